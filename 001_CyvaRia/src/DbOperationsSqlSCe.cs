/*
 * Implements the database operations base class for SQL Server Compact by loading the engine
 * assembly at run time instead of referencing it, so one program can handle database files of
 * different engine versions. Connecting, verifying, compacting and repairing read the version from
 * the database file header, while create and upgrade take the version as an argument. The
 * System.Data.SqlServerCe.dll for that version and the process bitness is then loaded, unless
 * DllPath is set. Its SqlCeConnection or SqlCeEngine is driven through dynamic calls. The static
 * maintenance methods report any exception through Alerts.Error and return false.
 */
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
            // A DllPath that is set is used whatever version is passed; otherwise each call picks
            // the engine build of its version.
            string dllPath = DllPath;
            if (string.IsNullOrEmpty(dllPath)) {
                // Path layout is <exe dir>\v<version>\amd64 or x86\System.Data.SqlServerCe.dll,
                // chosen by the process bitness, which the engine must match.
                dllPath = Path.Combine(Misc.ExeDirectory, "v" + version, System.Environment.Is64BitProcess ? "amd64" : "x86", "System.Data.SqlServerCe.dll");
            }

            // Assembly.LoadFile loads the exact file given, so dlls from different version folders
            // can be loaded in one process. The named type is then instantiated with args as its
            // constructor argument, which for SqlCeEngine is the connection string.
            Assembly asDll = Assembly.LoadFile(dllPath);
            Type tpDll = asDll.GetType($"System.Data.SqlServerCe.{className}");
            return Activator.CreateInstance(tpDll, args);
        }

        
        // Load enum of value from versioned dll
        static object LoadRepairOptionsFromDll(string version, int index = 2) {
            // Resolves the dll path the same way as BuildObjectFromDll, so the enum comes from the
            // same assembly as the engine that receives it.
            string dllPath = DllPath;
            if (string.IsNullOrEmpty(dllPath)) {
                dllPath = Path.Combine(Misc.ExeDirectory, "v" + version, System.Environment.Is64BitProcess ? "amd64" : "x86", "System.Data.SqlServerCe.dll");
            }

            Assembly asDll = Assembly.LoadFile(dllPath);
            Type tpDll = asDll.GetType("System.Data.SqlServerCe.RepairOption");
            // Returns the enum value at position index in the array from GetEnumValues. RepairDB
            // passes 2.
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
            // The connection object comes from the dll matching the version just stored in
            // Version. Its connection string is set before Open, and the shared command is created
            // only after Open.
            connection.ConnectionString = connectionString; 
            connection.Open();
            command = connection.CreateCommand();
        }

        /// <summary>
        /// Adopts a connection opened elsewhere without loading any dll or setting Version, which
        /// stays null.
        /// </summary>
        protected override void _set_connection(IDbConnection conn) {
            connection = conn;
            command = connection.CreateCommand();
        }


        /// <summary>
        /// Does nothing, so disconnecting releases nothing through this override.
        /// </summary>
        protected override void _disconnect() {
        }



        // Sql server methods
        public static string BuildConnectionString(string database) {
            // Builds a connection string with an empty password.
            return BuildConnectionString(database, "");
        }            

        public static string BuildConnectionString(string database, string password) {
            // SqlSCeConnParam turns the database and password into a connection string.
            var cp = new SqlSCeConnParam {
                database = database,
                password = password
            };
            return cp.ConnectionString;
        }
        
        // Create SQL Server CE database
        public static bool CreateDB(string connStr, string ver) {
            try {
                // The version comes from the caller, since a database not yet created has no
                // header to read.
                using (dynamic engine = BuildObjectFromDll("SqlCeEngine", ver, connStr)) {
                    engine.CreateDatabase();
                }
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
                // Returns Verify's result. Any exception, including one from detecting the version
                // or loading the dll, gives false.
                using (dynamic engine = BuildObjectFromDll("SqlCeEngine", GetVersion(SqlSCeConnParam.SdfPath(connStr)), connStr)) {
                    result = engine.Verify();
                }
            } catch(Exception ex){
                Alerts.Error(ex);
                return false;
            }
            return result;
        }
        
        //Compact SQL Server CE database
        public static bool CompactDB(string connStr, string resultConnStr = null) {
            try {
                using (dynamic engine = BuildObjectFromDll("SqlCeEngine", GetVersion(SqlSCeConnParam.SdfPath(connStr)), connStr)) {
                    // A null resultConnStr is passed to Compact unchanged.
                    engine.Compact(resultConnStr);
                }
            } catch(Exception ex) {
                Alerts.Error(ex);
                return false;
            }
            return true;
        }

        //Upgrade SQL Server CE database
        public static bool UpgradeDB(string connStr, string ver, string resultConnStr = null) {
            try {
                using (dynamic engine = BuildObjectFromDll("SqlCeEngine", ver, connStr)) {
                    // ver picks which engine dll performs the upgrade. The parameterless Upgrade
                    // is called when no target connection string is given.
                    if(resultConnStr!= null) {
                        engine.Upgrade(resultConnStr);
                    }
                    else {
                        engine.Upgrade();
                    }
                }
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
                using (dynamic engine = BuildObjectFromDll("SqlCeEngine", ver, connStr)) {
                    // The repair option is loaded from the same versioned dll as the engine and is
                    // picked by position.
                    dynamic option = LoadRepairOptionsFromDll(ver, 2);
                    engine.Repair(resultConnStr, option);
                }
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
                // FileShare.ReadWrite lets the header be read while another process has the file
                // open for writing.
                using (FileStream fstream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    BinaryReader reader = new BinaryReader(fstream);

                    // The little-endian integer at offset 16 is matched against four known values.
                    // Any other value leaves an empty string, while an IO failure returns null, so
                    // callers can see three kinds of result.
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
