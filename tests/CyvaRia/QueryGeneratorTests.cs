/*
 * Checks the SQL text generator, which is built from a table name, a comma-separated field list
 * and a key field. The statements it writes are run on the test database, and their exact text is
 * compared under each quoting mode.
 */
using System;
using System.Collections;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    public class QueryGeneratorTests
    {
        [Fact]
        public void GeneratedStatementsRunOnTheDatabase()
        {
            // The third argument names the key field used in the where clause of select, update
            // and delete.
            var gen = new QueryGenerator("qg_test", "id, name", "id");
            var db = new DbOperationsODBC(DbOperationsTests.ConnectionString);
            db.Connect();
            try
            {
                db.ExecuteNonQuery("create temporary table qg_test (id int, name varchar(50))");
                // The generator puts values into the SQL text instead of binding them, so the
                // apostrophe has to be doubled for the insert to parse.
                Assert.Equal(1, db.ExecuteNonQuery(gen.Insert(new Hashtable { { "id", 1 }, { "name", "O'Neil" } })));
                // A generator whose field list is only name selects that single column, which
                // ExecuteScalar returns.
                Assert.Equal("O'Neil", db.ExecuteScalar(new QueryGenerator("qg_test", "name", "id").Select(new Hashtable { { "id", 1 } })));
                Assert.Equal(1, db.ExecuteNonQuery(gen.Update(new Hashtable { { "id", 1 }, { "name", "D'Arcy" } })));
                Assert.Equal("D'Arcy", db.ExecuteScalar("select name from qg_test where id = ?", 1));
                Assert.Equal(1, db.ExecuteNonQuery(gen.Delete(new Hashtable { { "id", 1 } })));
                // After the delete the table is empty, so the scalar is null.
                Assert.Null(db.ExecuteScalar("select name from qg_test"));
            }
            finally
            {
                db.Disconnect();
            }
        }

        [Fact]
        public void QuotesValuesByModeAndDoublesQuotes()
        {
            var gen = new QueryGenerator("t", "id, name", "id");
            var row = new Hashtable { { "id", 1 }, { "name", "O'Neil" } };
            var nul = new Hashtable { { "id", 1 }, { "name", "null" } };

            // The default mode quotes every value but writes the string "null" as the bare
            // keyword, as the update below shows.
            Assert.Equal("select id, name from t where id='1'", gen.Select(row));
            Assert.Equal("insert into t (id, name) values ('1', 'O''Neil')", gen.Insert(row));
            Assert.Equal("update t set id='1', name=null where id='1'", gen.Update(nul));
            // With no key value in the row, the key condition becomes "is null".
            Assert.Equal("delete from t where id is null", gen.Delete(new Hashtable()));

            // AUTO leaves numbers bare and quotes strings, and still turns "null" into the
            // keyword.
            gen.QuotaUsage = QueryGenerator.QuotaUsageType.AUTO;
            Assert.Equal("update t set id=1, name='O''Neil' where id=1", gen.Update(row));
            Assert.Equal("insert into t (id, name) values (1, null)", gen.Insert(nul));

            // ALL quotes even the word null.
            gen.QuotaUsage = QueryGenerator.QuotaUsageType.ALL;
            Assert.Equal("insert into t (id, name) values ('1', 'null')", gen.Insert(nul));

            // NONE writes values as they are, apostrophes included.
            gen.QuotaUsage = QueryGenerator.QuotaUsageType.NONE;
            Assert.Equal("update t set id=1, name=O'Neil where id=1", gen.Update(row));
        }

        [Fact]
        public void RefusesInsertAndUpdateWithoutFields()
        {
            var gen = new QueryGenerator("t", "id, name", "id");
            // The row holds none of the generator's fields, so there is nothing to insert or set.
            var other = new Hashtable { { "other", 1 } };
            Assert.Throws<ArgumentException>(() => gen.Insert(other));
            Assert.Throws<ArgumentException>(() => gen.Update(other));
        }
    }
}
