/*
 * Checks DbOps against an ODBC database, reached with the connection string of the CyvaRia tests,
 * and checks ChangeNotificationSender against a UDP socket on this machine. The ratings table is
 * rebuilt from the shipped Ratings.sql. The global DbConnectionString setting, which DbOps reads,
 * is set for each step and cleared in finally.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CyvaRia;
using PhotoSelector;
using PhotoSelector.Properties;
using Xunit;

namespace Tests.PhotoSelector
{
    public class DbOpsTests
    {
        private static string Shipped(string name) =>
            Path.Combine(Path.GetDirectoryName(typeof(DbOpsTests).Assembly.Location), name);

        [Fact]
        public void KeepsRatingsInTheShippedTable()
        {
            var db = new DbOperationsODBC(Tests.CyvaRia.DbOperationsTests.ConnectionString);
            db.Connect();
            var dbOps = new DbOps();
            try
            {
                db.ExecuteNonQuery("drop table if exists ratings");
                db.ExecuteNonQuery(File.ReadAllText(Shipped("Ratings.sql")));

                Settings.Default["DbConnectionString"] = "";
                // With an empty connection string, SetRating reports failure instead of throwing.
                Assert.False(dbOps.SetRating("/photos/a.jpg", 3));

                Settings.Default["DbConnectionString"] = Tests.CyvaRia.DbOperationsTests.ConnectionString;
                Assert.True(dbOps.SetRating("/photos/a.jpg", 3));
                Assert.True(dbOps.SetRating("/photos/O'Neil.jpg", 1));
                // Rating a path again replaces its row: a.jpg goes from 3 to 5, and with
                // O'Neil.jpg the table holds 2 rows; the apostrophe checks that paths are quoted
                // correctly.
                Assert.True(dbOps.SetRating("/photos/a.jpg", 5));
                Assert.Equal(5, db.ExecuteScalar("select rating from ratings where path = ?", "/photos/a.jpg"));
                // Convert.ToInt64 accepts whatever integer type the driver returns for count(*).
                Assert.Equal(2L, Convert.ToInt64(db.ExecuteScalar("select count(*) from ratings")));

                // a failure gives false, and the next call connects anew
                db.ExecuteNonQuery("drop table ratings");
                Assert.False(dbOps.SetRating("/photos/a.jpg", 2));
                db.ExecuteNonQuery(File.ReadAllText(Shipped("Ratings.sql")));
                Assert.True(dbOps.SetRating("/photos/a.jpg", 2));
            }
            finally
            {
                dbOps.Disconnect();
                Settings.Default["DbConnectionString"] = "";
                db.ExecuteNonQuery("drop table if exists ratings");
                db.Disconnect();
            }
        }

        [Fact]
        public void SendsTheChangedPathToThisMachine()
        {
            // The socket is bound to NotificationPort before sending, so the datagram has a
            // receiver; the 5-second timeout makes Receive throw instead of hanging if nothing
            // arrives.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Settings.Default.NotificationPort)))
            {
                udp.Client.ReceiveTimeout = 5000;
                new ChangeNotificationSender().Send("/photos/ä b.jpg");
                var from = new IPEndPoint(IPAddress.Any, 0);
                // The path, with its ä and its space, must arrive as UTF-8 bytes.
                Assert.Equal("/photos/ä b.jpg", Encoding.UTF8.GetString(udp.Receive(ref from)));
            }
        }
    }
}
