using System;
using System.IO;
using System.Data;
using System.Reflection;



namespace CyvaRia {


    public class DbOperationsSqlSCe: DbOperations {


        // Instance variables (SQL Server CE version of database objects)
        public string Version { get; private set; }


        // Global variables
        public static string DllPath { get; set; } = null;


        // Load assembly
        static object BuildObjectFromDll(string className, string version, string args = null) {
            // Once DllPath is set, every later call reuses it whatever version is passed, so one
            // process loads one engine build.
            if (string.IsNullOrEmpty(DllPath)) {
                // Path layout is <exe dir>\v<version>\amd64 or x86\System.Data.SqlServerCe.dll,
                // chosen by the OS bitness rather than the process bitness.
                DllPath = Path.Combine(Misc.ExeDirectory, "v" + version, System.Environment.Is64BitOperatingSystem ? "amd64" : "x86", "System.Data.SqlServerCe.dll");
            }

            // The engine is bound late by reflection so that the assembly matching the file format
            // can be picked at run time instead of being referenced at build time.
            Assembly asDll = Assembly.LoadFile(DllPath);
            Type tpDll = asDll.GetType($"System.Data.SqlServerCe.{className}");
            // When args is given it is handed to the constructor, here as the connection string of
            // SqlCeEngine.
            return Activator.CreateInstance(tpDll, args);
        }

        
        // Load enum of value from versioned dll
        static object LoadRepairOptionsFromDll(string version, int index = 2) {
            if (string.IsNullOrEmpty(DllPath)) {
                DllPath = Path.Combine(Misc.ExeDirectory, "v" + version, System.Environment.Is64BitOperatingSystem ? "amd64" : "x86", "System.Data.SqlServerCe.dll");
            }

            Assembly asDll = Assembly.LoadFile(DllPath);
            // The enum has to come from the same loaded assembly as the engine, or the Repair call
            // cannot bind to it.
            Type tpDll = asDll.GetType("System.Data.SqlServerCe.RepairOption");
            System.Array items = tpDll.GetEnumValues();
            return items.GetValue(index);
        }



        // Constructors
        public DbOperationsSqlSCe() {
        }

        public DbOperationsSqlSCe(string connectionString) : base(connectionString) {
        }

        public DbOperationsSqlSCe(IConnParam cp) : base(cp) {
        }

        public DbOperationsSqlSCe(IDbConnection conn) : base(conn) {
        }


        // Connection methods
        protected override void _connect() {
            // Get version
            Version = GetVersion(SqlSCeConnParam.SdfPath(connectionString));

            // Build object
            connection = (dynamic)BuildObjectFromDll("SqlCeConnection", Version);
            // connection is dynamic here, so member errors only show up at run time.
            connection.ConnectionString = connectionString; 
            connection.Open();
            command = connection.CreateCommand();
        }

        protected override void _set_connection(IDbConnection conn) {
            connection = conn;
            command = connection.CreateCommand();
        }


        protected override void _disconnect() {
        }



        // Sql server methods
        public static string BuildConnectionString(string database) {
            return BuildConnectionString(database, "");
        }            

        public static string BuildConnectionString(string database, string password) {
            var cp = new SqlSCeConnParam {
                database = database,
                password = password
            };
            return cp.ConnectionString;
        }
        
        // Create SQL Server CE database
        public static bool CreateDB(string connStr, string ver) {
            try {
                // ver selects which engine build creates the file; no file exists yet to read a
                // version from.
                dynamic engine = BuildObjectFromDll("SqlCeEngine", ver, connStr);
                engine.CreateDatabase();
                engine.Dispose();
            } catch(Exception ex) {
                Alerts.Error(ex);
                return false;
            }
            return true;
        }
        
        // Verify SQL Server CE database
        public static bool VerifyDB(string connStr) {
            bool result = false;
            try {
                // Verify reports failure through both false and any exception, and both give false
                // here.
                dynamic engine = BuildObjectFromDll("SqlCeEngine", GetVersion(SqlSCeConnParam.SdfPath(connStr)), connStr);
                result = engine.Verify();
                engine.Dispose();
            } catch(Exception ex){
                Alerts.Error(ex);
                return false;
            }
            return result;
        }
        
        //Compact SQL Server CE database
        public static bool CompactDB(string connStr, string resultConnStr = null) {
            try {
                dynamic engine = BuildObjectFromDll("SqlCeEngine", GetVersion(SqlSCeConnParam.SdfPath(connStr)), connStr);
                // A null result string compacts in place.
                engine.Compact(resultConnStr);
                engine.Dispose();
            } catch(Exception ex) {
                Alerts.Error(ex);
                return false;
            }
            return true;
        }

        //Upgrade SQL Server CE database
        public static bool UpgradeDB(string connStr, string ver, string resultConnStr = null) {
            try {
                // ver names the target engine to upgrade to, not the current file version, which
                // would be lower.
                dynamic engine = BuildObjectFromDll("SqlCeEngine", ver, connStr);
                if(resultConnStr!= null) {
                    engine.Upgrade(resultConnStr);
                }
                else {
                    engine.Upgrade();
                }
                engine.Dispose();
            } catch(Exception ex) {
                Alerts.Error(ex);
                return false;
            }
            return true;
        }
        
        // Repair SQL Server CE database
        public static bool RepairDB(string connStr, string resultConnStr = null) {
            try {
                string ver = GetVersion(SqlSCeConnParam.SdfPath(connStr));
                dynamic engine = BuildObjectFromDll("SqlCeEngine", ver, connStr);
                // Position 2 of the RepairOption values is passed; see LoadRepairOptionsFromDll
                // for why this is by position.
                dynamic option = LoadRepairOptionsFromDll(ver, 2);
                engine.Repair(resultConnStr, option);
                engine.Dispose();
            } catch(Exception ex) {
                Alerts.Error(ex);
                return false;
            }
            return true;
        }
 
        //Get SQL Server CE database version number
        public static string GetVersion(string path) {
            string version = "";

            try {
                // FileShare.ReadWrite lets the header be read while another connection has the
                // file open.
                using (FileStream fstream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    BinaryReader reader = new BinaryReader(fstream);

                    // The format marker is the 32-bit little-endian integer at byte offset 16.
                    fstream.Seek(16, SeekOrigin.Begin);
                    int v = reader.ReadInt32();
                    switch (v) {
                        case 0x73616261:
                            version = "2.0";
                            break;
                        case 0x2DD714:
                            version = "3.0";
                            break;
                        case 0x357B9D:
                            version = "3.5";
                            break;
                        case 0x3D0900:
                            version = "4.0";
                            break;
                    }

                    reader.Close();
                }
            } catch {
                return null;
            }
            return version;
        }

        
    }
}
