using System;
using System.IO;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    // The engine is stubs/SqlServerCe, a stand-in for SQL Server Compact that the build places in
    // v4.0/amd64 beside the tests, the layout DbOperationsSqlSCe looks for beside the program
    public class DbOperationsSqlSCeTests : IDisposable
    {
        private readonly string dir = Misc.CreateTempDir();

        public DbOperationsSqlSCeTests()
        {
            // The path is taken from the test assembly's location, so the tests don't depend on
            // the working directory.
            DbOperationsSqlSCe.DllPath = Path.Combine(Path.GetDirectoryName(typeof(DbOperationsSqlSCeTests).Assembly.Location),
                "v4.0", "amd64", "System.Data.SqlServerCe.dll");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Sdf(string name, int marker)
        {
            string path = Path.Combine(dir, name + ".sdf");
            var header = new byte[24];
            BitConverter.GetBytes(marker).CopyTo(header, 16);
            File.WriteAllBytes(path, header);
            return path;
        }

        [Fact]
        public void CreatesVerifiesCompactsAndConnects()
        {
            // BuildConnectionString adds the .sdf extension, so new names new.sdf.
            string connStr = DbOperationsSqlSCe.BuildConnectionString(Path.Combine(dir, "new"));
            Assert.True(DbOperationsSqlSCe.CreateDB(connStr, "4.0"));
            Assert.Equal("4.0", DbOperationsSqlSCe.GetVersion(Path.Combine(dir, "new.sdf")));
            Assert.True(DbOperationsSqlSCe.VerifyDB(connStr));
            // Without a destination, compacting rewrites the file in place.
            Assert.True(DbOperationsSqlSCe.CompactDB(connStr));
            string copy = DbOperationsSqlSCe.BuildConnectionString(Path.Combine(dir, "copy"));
            Assert.True(DbOperationsSqlSCe.CompactDB(connStr, copy));
            Assert.True(DbOperationsSqlSCe.VerifyDB(copy));

            var db = new DbOperationsSqlSCe(connStr);
            db.Connect();
            // Version on a connected instance reports the same 4.0 that GetVersion reads from the
            // file.
            Assert.Equal("4.0", db.Version);
            db.Disconnect();
        }

        [Fact]
        public void UpgradesOlderFilesInPlaceOrIntoANewFile()
        {
            string old = DbOperationsSqlSCe.BuildConnectionString(Sdf("old", 0x357B9D));
            Assert.Equal("3.5", DbOperationsSqlSCe.GetVersion(Path.Combine(dir, "old.sdf")));
            string upgraded = DbOperationsSqlSCe.BuildConnectionString(Path.Combine(dir, "upgraded"));
            // With a destination, the upgrade writes a new 4.0 file and leaves old.sdf at 3.5;
            // without one, it rewrites old.sdf itself.
            Assert.True(DbOperationsSqlSCe.UpgradeDB(old, "4.0", upgraded));
            Assert.Equal("4.0", DbOperationsSqlSCe.GetVersion(Path.Combine(dir, "upgraded.sdf")));
            Assert.Equal("3.5", DbOperationsSqlSCe.GetVersion(Path.Combine(dir, "old.sdf")));
            Assert.True(DbOperationsSqlSCe.UpgradeDB(old, "4.0"));
            Assert.Equal("4.0", DbOperationsSqlSCe.GetVersion(Path.Combine(dir, "old.sdf")));
        }

        [Fact]
        public void MissingAndUnknownFilesHaveNoVersion()
        {
            // GetVersion tells missing files from unknown ones: null for no file, and the empty
            // string for a file whose marker it doesn't recognize.
            Assert.Null(DbOperationsSqlSCe.GetVersion(Path.Combine(dir, "missing.sdf")));
            // VerifyDB returns false for a missing file instead of throwing.
            Assert.False(DbOperationsSqlSCe.VerifyDB(DbOperationsSqlSCe.BuildConnectionString(Path.Combine(dir, "missing"))));
            Sdf("unknown", 12345);
            Assert.Equal("", DbOperationsSqlSCe.GetVersion(Path.Combine(dir, "unknown.sdf")));
        }

        // Without DllPath each call loads the engine of its own version beside the program
        [Fact]
        public void AFailedLookupDoesNotFixTheEngineForLaterCalls()
        {
            DbOperationsSqlSCe.DllPath = null;
            // VerifyDB fails here first, and CreateDB must still succeed after it.
            Assert.False(DbOperationsSqlSCe.VerifyDB(DbOperationsSqlSCe.BuildConnectionString(Path.Combine(dir, "missing"))));
            Assert.True(DbOperationsSqlSCe.CreateDB(DbOperationsSqlSCe.BuildConnectionString(Path.Combine(dir, "new")), "4.0"));
        }

        [Fact]
        public void ConnectionStringNamesTheSdfFile()
        {
            // Bare names get .sdf, while an existing extension is kept whatever its case. A
            // password, when given, comes before the size and mode.
            Assert.Equal("Data Source='a.sdf'; Max Database Size=1024; Mode='Read Write'",
                DbOperationsSqlSCe.BuildConnectionString("a"));
            Assert.Equal("Data Source='b.SDF'; Password='pw'; Max Database Size=1024; Mode='Read Write'",
                DbOperationsSqlSCe.BuildConnectionString("b.SDF", "pw"));
            var cp = new SqlSCeConnParam { database = "c", openMode = SqlSCeConnParam.OpenModes.Read_Only };
            // Read_Only becomes Mode='Read Only', and this string also adds the temp directory.
            Assert.Equal($"Data Source='c.sdf'; Max Database Size=1024; Mode='Read Only'; Temp File Directory='{Path.GetTempPath()}'",
                cp.ConnectionString);
            Assert.Equal("c.sdf", SqlSCeConnParam.SdfPath(cp.ConnectionString));
            // With no database set, reading ConnectionString throws NullReferenceException.
            Assert.Throws<NullReferenceException>(() => new SqlSCeConnParam().ConnectionString);
        }

        // Access files open through Windows' Jet engine, which Mono lacks: only the string is tested
        [Fact]
        public void OleDbConnectionStringNamesTheMdbFile()
        {
            // The password is quoted even when empty. As with the SDF builder, bare names get
            // .mdb, while b.MDB is kept as given.
            Assert.Equal("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=a.mdb;User ID=Admin;Jet OLEDB:Database Password=\"\";Mode=ReadWrite;",
                DbOperationsOleDb.BuildConnectionString("a"));
            Assert.Equal("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=b.MDB;User ID=Admin;Jet OLEDB:Database Password=\"pw\";Mode=ReadWrite;",
                DbOperationsOleDb.BuildConnectionString("b.MDB", "pw"));
            // An empty name throws NullReferenceException instead of producing a string.
            Assert.Throws<NullReferenceException>(() => DbOperationsOleDb.BuildConnectionString(""));
        }
    }
}
