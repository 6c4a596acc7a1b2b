namespace PhotoSelector
{
    using System;
    using CyvaRia;
    using Properties;

    /// <summary>
    /// Keeps each picture's rating in the ratings table (schema: Ratings.sql beside the program),
    /// through ODBC with the DbConnectionString setting; it connects on first use.
    /// </summary>
    public class DbOps
    {
        private readonly object sync = new object();
        private DbOperationsODBC db;

        /// <summary>
        /// False when no connection string is set or the database fails.
        /// </summary>
        public bool SetRating(string path, int rating)
        {
            lock (sync)
            {
                if (string.IsNullOrEmpty(Settings.Default.DbConnectionString))
                {
                    return false;
                }
                try
                {
                    if (db == null)
                    {
                        var conn = new DbOperationsODBC(Settings.Default.DbConnectionString);
                        conn.Connect();
                        db = conn;
                    }
                    if (db.ExecuteNonQuery("update ratings set rating = ? where path = ?", rating, path) == 0)
                    {
                        db.ExecuteNonQuery("insert into ratings (path, rating) values (?, ?)", path, rating);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Alerts.Debug(e);
                    Disconnect();
                    return false;
                }
            }
        }

        public void Disconnect()
        {
            lock (sync)
            {
                db?.Disconnect();
                db = null;
            }
        }
    }
}
