using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Collections;

namespace CyvaRia
{

    #region Conn params

    /// <summary>
    /// Both implementations throw when their required field is left empty.
    /// </summary>
    public interface IConnParam
    {
        string ConnectionString
        {
            get;
        }
    }

    public class OleDbConnParam : IConnParam
    {
        /// <summary>
        /// Access is prefered to be defined as OleDb
        /// </summary>
        public enum DbServerTypes { ACCESS }

        public DbServerTypes serverType = DbServerTypes.ACCESS;
        /// <summary>
        /// The database path/name
        /// </summary>
        public string database = "";
        /// <summary>
        /// User name, default Admin
        /// </summary>
        public string user = "Admin";
        /// <summary>
        /// Password
        /// </summary>
        public string password = "";

        /// <summary>
        /// Returns the connection string
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // Only "" is tested here. A null database fails at ToLower below, also with
                // NullReferenceException.
                if (database == "")
                    throw new NullReferenceException("database must be defined");

                switch (this.serverType)
                {
                    // ".mdb" is appended unless the name already ends with it in any case: "data"
                    // becomes "data.mdb", and "Data.MDB" is unchanged. The password goes inside
                    // double quotes.
                    case DbServerTypes.ACCESS: return String.Format(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}{1};User ID={2};Jet OLEDB:Database Password=""{3}"";Mode=ReadWrite;",
                                            database,
                                            database.ToLower().EndsWith(".mdb") ? "" : ".mdb",
                                            user,
                                            password);
                    // This is reached only by a serverType cast from a value outside the enum.
                    default: throw new NotImplementedException("Invalid server type");

                }

            }
        }
    }

    public class ODBCConnParam : IConnParam
    {
        /// <summary>
        /// The DSN name
        /// </summary>
        public string dsnName = "";

        /// <summary>
        /// Returns the connection string
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // Only "" is tested here. A null name yields "dsn=;".
                if (dsnName == "")
                    throw new NullReferenceException("dsnName field must be set");

                return String.Format("dsn={0};", dsnName);
            }
        }
    }

    #endregion

    #region Db operations classes
    /// <summary>
    /// Creates the supplied string for Access (OleDb) connection
    /// </summary>
    public class DbOperationsOleDb : DbOperations
    {
        public DbOperationsOleDb()
            : base() { }

        public DbOperationsOleDb(string connectionString)
            : base(connectionString) { }

        public DbOperationsOleDb(IConnParam cp)
            : base(cp)
        {

        }

        #region IDbOperations Members

        /// <summary>
        /// This opens at once and binds a fresh command to the connection, so connectionString must
        /// be set before it runs.
        /// </summary>
        protected override void _connect()
        {
            this.connection = new System.Data.OleDb.OleDbConnection();
            this.connection.ConnectionString = connectionString;
            this.connection.Open();

            this.command = new System.Data.OleDb.OleDbCommand();
            this.command.Connection = this.connection;
        }

        /// <summary>
        /// The supplied connection is used as it is and is neither opened nor closed here. Only a
        /// new command is bound to it.
        /// </summary>
        protected override void _set_connection(IDbConnection conn)
        {
            this.connection = conn;
            this.command = new System.Data.OleDb.OleDbCommand();
            this.command.Connection = this.connection;

        }


        /// <summary>
        /// This releases the provider's object pool only; this.connection is not closed here.
        /// </summary>
        protected override void _disconnect()
        {
            System.Data.OleDb.OleDbConnection.ReleaseObjectPool();
        }

        public static string BuildConnectionString(string database) { return BuildConnectionString(database, ""); }
        public static string BuildConnectionString(string database, string password)
        {
            OleDbConnParam cp = new OleDbConnParam();
            cp.database = database;
            cp.password = password;

            return cp.ConnectionString;

        }


        /// <summary>
        /// Returns a string representing the database structure
        /// </summary>
        /// <returns></returns>
        public string GetDbStructure()
        {
            System.Text.StringBuilder sb = new StringBuilder();

            OleDbConnection conn = (OleDbConnection)this.connection;

            // The restrictions are catalog, schema, table name and table type, and "TABLE" leaves
            // out views and system tables. The connection must be an open OleDbConnection, or the
            // cast or the call throws.
            DataTable dbTable = conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

            foreach (DataRow row in dbTable.Rows)
            {
                string tableName = row["TABLE_NAME"].ToString();
                sb.AppendFormat("\n{0}\n", tableName);

                // The restrictions are catalog, schema, table name and column name, so only this
                // table's columns are listed.
                DataTable fields = conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Columns, new object[] { null, null, tableName, null });


                foreach (DataRow f in fields.Rows)
                    sb.AppendFormat("\t{0}\n", f["COLUMN_NAME"]);
            }

            return sb.ToString();

        }

        #endregion


    }

    /// <summary>
    /// Creates the supplied string for ODBC connection
    /// </summary>
    public class DbOperationsODBC : DbOperations
    {
        public DbOperationsODBC()
            : base() { }

        public DbOperationsODBC(string connectionString)
            : base(connectionString) { }

        public DbOperationsODBC(IConnParam cp)
            : base(cp)
        {

        }

        public DbOperationsODBC(IDbConnection conn)
            : base(conn) { }
        #region IDbOperations Members

        protected override void _connect()
        {
            this.connection = new System.Data.Odbc.OdbcConnection();
            this.connection.ConnectionString = connectionString;
            this.connection.Open();


            this.command = new System.Data.Odbc.OdbcCommand();
            this.command.Connection = this.connection;

        }

        protected override void _set_connection(IDbConnection conn)
        {
            this.connection = conn;
            this.command = new System.Data.Odbc.OdbcCommand();
            this.command.Connection = this.connection;

        }

        protected override void _disconnect()
        {
            System.Data.Odbc.OdbcConnection.ReleaseObjectPool();
        }

        public static string BuildConnectionString(string dsnName)
        {
            ODBCConnParam cp = new ODBCConnParam();
            cp.dsnName = dsnName;

            return cp.ConnectionString;
        }

        #endregion

    }
    #endregion

    /// <summary>
    /// History changed event
    /// </summary>
    public delegate void HistoryChanged();

    /// <summary>
    /// Class to generate queries, parameter are given at cnstr
    /// </summary>
    public class QueryGenerator
    {
        /// <summary>
        /// NONE never quotes, and ALL always quotes. ALL_BUT_NULL quotes everything but the string
        /// "null". AUTO also leaves int, double and decimal unquoted.
        /// </summary>
        public enum QuotaUsageType { NONE, AUTO, ALL_BUT_NULL, ALL };

        private QuotaUsageType quotaUsage = QuotaUsageType.ALL_BUT_NULL;
        public QuotaUsageType QuotaUsage
        {
            get
            {
                return quotaUsage;
            }
            set
            {
                quotaUsage = value;
            }

        }
        // GENERATED READONLY VARS

        /// <summary>
        /// Names of fields (usee with Select and Insert only)
        /// </summary>
        private readonly string[] fields;

        /// <summary>
        /// Field to filter with ("update" where field = value; "insert" into filter fields)
        /// </summary>
        private readonly string[] filters;

        /// <summary>
        /// Table name to use
        /// </summary>
        private readonly string table;

        // SET ON GENERATION

        /// <summary>
        /// Hashtable with the data to insert/select etc
        /// </summary>
        private Hashtable data;


        // CONSTRUCTORS

        /// <summary>
        /// No-filter constructor
        /// </summary>
        /// <param name="table">Database table</param>
        /// <param name="fieldList">Fields to use (one, or comma-separated)</param>
        public QueryGenerator(string table, string fieldList)
        {
            this.table = table;
            // Fields may be separated by ',' or ';' and are trimmed, so "a, b;c" gives a, b and c.
            this.fields = fieldList.Split(new char[] { ',', ';' }); // for many fields
            for (int i = 0; i < fields.Length; i++)
                fields[i] = fields[i].Trim();
        }

        /// <summary>
        /// All you need to do update and delte, defines data table join fiels
        /// </summary>
        /// <param name="table">Database table</param>
        /// <param name="fieldList">Fields to use (one, or comma-separated)</param>
        /// <param name="filterList">Field to filter with (one, or comma-separated)</param>
        public QueryGenerator(string table, string fieldList, string filterList)
            : this(table, fieldList)
        {
            // Without this constructor filters stays null and no where clause is produced.
            this.filters = filterList.Split(new char[] { ',', ';' });   // ';' separated filters
            for (int i = 0; i < filters.Length; i++)
                filters[i] = filters[i].Trim();
        }



        // CLASS HELPER METHODS

        /// <summary>
        /// Whether or not to use quote '%value%' for a particular key
        /// </summary>
        /// <param name="key">key to check</param>
        /// <returns>' if needed, "" for neuter</returns>
        private string NeedQuota(string key)
        {
            switch (quotaUsage)
            {
                case QuotaUsageType.ALL_BUT_NULL:
                    // Only the exact lowercase string "null" goes unquoted and becomes SQL null. A
                    // missing key or a null value is quoted.
                    if (this.data[key] as string == "null")
                        return "";
                    else
                        return "'";
                case QuotaUsageType.NONE: return "";
                case QuotaUsageType.ALL: return "'";
                case QuotaUsageType.AUTO:
                    if (!this.data.ContainsKey(key))
                        return "";

                    if (this.data[key] as string == "null")
                        return "";

                    // Other numeric types, such as long or float, are still quoted.
                    if (this.data[key] is Double || this.data[key] is int || this.data[key] is decimal)
                        return "";
                    
                    return "'";

                default: return "";
            }

        }

        /// <summary>
        /// Value of a key, with single quotes doubled when it is quoted
        /// </summary>
        /// <param name="key">key to read</param>
        /// <returns>the value to put into the query</returns>
        private object EscapedValue(string key)
        {
            object value = this.data[key];
            // Only quoted values have ' doubled, so O'Brien becomes 'O''Brien'. Unquoted values go
            // into the query as they are.
            if (value != null && NeedQuota(key) == "'")
                return value.ToString().Replace("'", "''");
            return value;
        }

        // Query generating method
        /// <summary>
        /// Basic selexter
        /// </summary>
        /// <returns>The query string</returns>
        public string Select()
        {
            // With an empty table every filter becomes "is null".
            return this.Select(new Hashtable());
        }

        /// <summary>
        /// Selecter with "where" clause
        /// </summary>
        /// <param name="hdata">Data as record ("where" data)</param>
        /// <returns>The query string</returns>
        public string Select(Hashtable hdata)
        {
            // Each call replaces data, which NeedQuota and EscapedValue read.
            this.data = hdata;
            StringBuilder query = new StringBuilder();
            query.Append("select ");

            // ADD FIELDS
            if (this.fields != null && this.fields.Length > 0)
            {
                foreach (string s in this.fields)
                    query.AppendFormat("{0}, ", s);
                    
                query.Remove(query.Length - 2, 2);       // cut last ', '
            }
            else
                query.Append(" * ");

            // ADD TABLE
            query.AppendFormat(" from {0}", table);


            // ADD FILTERS
            if (this.filters != null && this.filters.Length > 0)
            {
                query.Append(" where ");
                foreach (string s in this.filters)
                {
                    // A filter missing from hdata becomes "is null". A key present with a null
                    // value gives field='' under ALL_BUT_NULL.
                    if (this.data.ContainsKey(s))
                        query.AppendFormat("{0}={1}{2}{1}  and  ", s, NeedQuota(s), EscapedValue(s));
                    else
                        query.AppendFormat("{0} is null  and  ", s);
                }
                // This removes seven characters: the two spaces, "and" and two more spaces
                // appended after each condition.
                query.Remove(query.Length - 7, 7); // cut last ' and  '
            }

            return query.ToString();
        }

        /// <summary>
        /// Inserter with given data as record
        /// </summary>
        /// <param name="hdata">data as record</param>
        /// <returns>The query string</returns>
        public string Insert(Hashtable hdata)
        {
            this.data = hdata;
            StringBuilder query = new StringBuilder();
            query.AppendFormat("insert into {0} (", table);
            if (this.fields == null) throw new NullReferenceException("Required parameters missing");
            foreach (string s in this.fields)
            {
                // Fields missing from hdata are skipped in both lists by the same test, so columns
                // and values stay in the same order.
                if (data.ContainsKey(s))
                    query.AppendFormat("{0}, ", s);
            }
            
            // check for empty query (no indexes)
            if (query[query.Length-1] == '(')
                throw new ArgumentException("Required parameters missing");

             query.Remove(query.Length - 2, 2); // cut last ', '

             query.Append(") values (");
             foreach (string s in this.fields)
             {
                 if (data.ContainsKey(s))
                     query.AppendFormat("{0}{1}{0}, ", NeedQuota(s), EscapedValue(s));
             }
             
             // no need to repeat the check!
             query.Remove(query.Length - 2, 2); // cut last ', '

             query.Append(")");

             return query.ToString();


        }

        /// <summary>
        /// Updater with given data both as record and filter
        /// </summary>
        /// <param name="hdata">data as record</param>
        /// <returns>The query string</returns>
        public string Update(Hashtable hdata)
        {
            this.data = hdata;
            StringBuilder query = new StringBuilder();
            query.AppendFormat("update {0} set ", table);
            if (this.fields == null) throw new NullReferenceException("Required parameters missing");
            foreach (string s in this.fields)
            {
                // The set and where parts read the same hashtable, so a name in both lists is set
                // to the value it is filtered by.
                if (data.ContainsKey(s))
                    query.AppendFormat("{0}={1}{2}{1}, ", s, NeedQuota(s), EscapedValue(s));
            }

            // check for empty query (no update fields)
            if (query.ToString().EndsWith(" set "))
                throw new ArgumentException("Required parameters missing");

            query.Remove(query.Length - 2, 2); // cut last ', '

            // add filters
            if (this.filters != null && this.filters.Length > 0)
            {
                query.Append(" where ");
                foreach (string s in this.filters)
                {
                    if (this.data.ContainsKey(s))
                        query.AppendFormat("{0}={1}{2}{1}  and  ", s, NeedQuota(s), EscapedValue(s));
                    else
                        query.AppendFormat("{0} is null  and  ", s);
                }
                query.Remove(query.Length - 7, 7); // cut last ' and  '

            }

            return query.ToString();


        }

        /// <summary>
        /// Deleter with given data as filter
        /// </summary>
        /// <param name="hdata">data as filter</param>
        /// <returns>The query string</returns>
        public string Delete(Hashtable hdata)
        {
            this.data = hdata;
            StringBuilder query = new StringBuilder();
            // With the two-argument constructor there are no filters, so the statement has no
            // where clause and applies to every row.
            query.AppendFormat("delete from {0}", table);

            // ADD FILTERS
            if (this.filters != null && this.filters.Length > 0)
            {
                query.Append(" where ");
                foreach (string s in this.filters)
                {
                    if (this.data.ContainsKey(s))
                        query.AppendFormat("{0}={1}{2}{1}  and  ", s, NeedQuota(s), EscapedValue(s));
                    else
                        query.AppendFormat("{0} is null  and  ", s);
                }
                query.Remove(query.Length - 7, 7); // cut last ' and  '
            }

            return query.ToString();
        }
    }
}
