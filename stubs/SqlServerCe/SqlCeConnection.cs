// A stand-in for the SQL Server Compact engine, which can't be had here: a connection opens the
// database file its Data Source names; its commands run no SQL.
using System.Data.Common;
using System.IO;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : IDbConnection
    {
        private FileStream file;

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }
        public int ConnectionTimeout => 0;
        public string Database => DataSource(ConnectionString);
        public ConnectionState State => file == null ? ConnectionState.Closed : ConnectionState.Open;

        public void Open()
        {
            file = new FileStream(DataSource(ConnectionString), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public void Close()
        {
            file?.Dispose();
            file = null;
        }

        public void Dispose() => Close();
        public IDbCommand CreateCommand() => new SqlCeCommand { Connection = this };
        /// <summary>
        /// Both overloads throw in this stub, unlike SQL Server Compact, whose connection starts a
        /// transaction.
        /// </summary>
        public IDbTransaction BeginTransaction() => throw new NotSupportedException();
        public IDbTransaction BeginTransaction(IsolationLevel il) => throw new NotSupportedException();
        public void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        internal static string DataSource(string connectionString)
        {
            return (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
        }
    }

    public class SqlCeCommand : IDbCommand
    {
        private const string NoSql = "The SQL Server Compact stand-in runs no SQL";

        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public CommandType CommandType { get; set; }
        public IDbConnection Connection { get; set; }
        public IDbTransaction Transaction { get; set; }
        public UpdateRowSource UpdatedRowSource { get; set; }
        public IDataParameterCollection Parameters => throw new NotSupportedException(NoSql);
        public IDbDataParameter CreateParameter() => throw new NotSupportedException(NoSql);
        public int ExecuteNonQuery() => throw new NotSupportedException(NoSql);
        public IDataReader ExecuteReader() => throw new NotSupportedException(NoSql);
        public IDataReader ExecuteReader(CommandBehavior behavior) => throw new NotSupportedException(NoSql);
        public object ExecuteScalar() => throw new NotSupportedException(NoSql);
        public void Prepare() { }
        public void Cancel() { }
        public void Dispose() { }
    }
}
