using System;
using System.Data;

namespace CyvaRia
{
    /// <summary>
    /// Base of the database operation classes: holds the connection and the command, and runs
    /// statements whose values are passed as positional parameters
    /// </summary>
    public abstract class DbOperations
    {
        protected IDbConnection connection;
        protected IDbCommand command;
        protected string connectionString;

        protected DbOperations() { }

        protected DbOperations(string connectionString)
        {
            this.connectionString = connectionString;
        }

        protected DbOperations(IConnParam cp)
            : this(cp.ConnectionString) { }

        protected DbOperations(IDbConnection conn)
        {
            _set_connection(conn);
        }

        protected abstract void _connect();
        protected abstract void _set_connection(IDbConnection conn);
        protected abstract void _disconnect();

        public void Connect()
        {
            _connect();
        }

        public void Disconnect()
        {
            if (connection != null)
                connection.Close();
            _disconnect();
        }

        /// <summary>
        /// Prepares the command with the statement and its positional parameters (? in ODBC)
        /// </summary>
        private IDbCommand Prepare(string sql, object[] values)
        {
            command.CommandText = sql;
            command.Parameters.Clear();
            foreach (object value in values)
            {
                IDbDataParameter p = command.CreateParameter();
                p.Value = value ?? DBNull.Value;
                command.Parameters.Add(p);
            }
            return command;
        }

        /// <summary>
        /// Runs a statement
        /// </summary>
        /// <param name="sql">the statement, its values marked as positional parameters</param>
        /// <param name="values">the values of the parameters, in order</param>
        /// <returns>the number of rows affected</returns>
        public int ExecuteNonQuery(string sql, params object[] values)
        {
            return Prepare(sql, values).ExecuteNonQuery();
        }

        /// <summary>
        /// Runs a query
        /// </summary>
        /// <param name="sql">the query, its values marked as positional parameters</param>
        /// <param name="values">the values of the parameters, in order</param>
        /// <returns>the first column of the first row, null when there is none</returns>
        public object ExecuteScalar(string sql, params object[] values)
        {
            return Prepare(sql, values).ExecuteScalar();
        }
    }
}
