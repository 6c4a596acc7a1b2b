/*
 * Checks the ODBC database wrapper against a live PostgreSQL server. The test connects, creates a
 * temporary table, and runs ?-parameterised insert and select statements. It disconnects in a
 * finally block, so the connection is closed even when an assertion fails.
 */
using System;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    public class DbOperationsTests
    {
        // The database and user that tests/setup.sh makes on the local PostgreSQL
        public const string ConnectionString =
            "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=cyvaria;Uid=cyvaria;Pwd=cyvaria";

        [Fact]
        public void RunsParameterisedStatementsThroughOdbc()
        {
            var db = new DbOperationsODBC(ConnectionString);
            db.Connect();
            try
            {
                // A temporary table lasts only for this connection, so nothing is left behind once
                // Disconnect runs.
                db.ExecuteNonQuery("create temporary table dbops_test (id int, name varchar(50))");
                // The apostrophe goes in as a bound parameter, so it needs no quoting, and exactly
                // one row is affected.
                Assert.Equal(1, db.ExecuteNonQuery("insert into dbops_test (id, name) values (?, ?)", 7, "O'Neil"));
                Assert.Equal("O'Neil", db.ExecuteScalar("select name from dbops_test where id = ?", 7));
                // No row has id 8, and ExecuteScalar is expected to give null rather than throw.
                Assert.Null(db.ExecuteScalar("select name from dbops_test where id = ?", 8));
                Assert.ThrowsAny<Exception>(() => db.ExecuteNonQuery("select from nowhere ?", 1));
            }
            finally
            {
                db.Disconnect();
            }
        }
    }
}
