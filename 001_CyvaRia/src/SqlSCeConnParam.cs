/*
 * Builds a connection string for an .sdf database file from public fields, and extracts the Data
 * Source value back from such a string.
 */
namespace CyvaRia;

using System;
using System.IO;
using System.Text.RegularExpressions;

public class SqlSCeConnParam : IConnParam
{
    /// <value>Connection path to database.</value>
    public string database = "";

    ///<value>Database password, empty if the database has none.</value>
    public string password = "";
    /// <summary>
    /// Written verbatim as Max Database Size.
    /// </summary>
    public int maxDbSize = 1024;
    /// <summary>
    /// Defaults to Read_Write, the first enum value.
    /// </summary>
    public OpenModes openMode;

    public string ConnectionString
    {
        get
        {
            // An empty path throws before any string is built.
            if (database == "")
            {
                throw new NullReferenceException("Database must be defined");
            }

            // The Read_Only value closes the Mode quote itself and adds a Temp File Directory key,
            // whose value is then closed by the format's trailing quote.
            string mode = openMode switch
            {
                OpenModes.Read_Write => "Read Write",
                OpenModes.Read_Only => string.Format("Read Only'; Temp File Directory='{0}", Path.GetTempPath()),
                OpenModes.Exclusive => "Exclusive",
                OpenModes.Shared_Read => "Shared Read",
                _ => throw new InvalidOperationException("Unknown mode"),
            };

            // ".sdf" is appended unless the path already ends in it, in any case. For example,
            // "data" with no password gives "Data Source='data.sdf'; Max Database Size=1024;
            // Mode='Read Write'".
            return string.IsNullOrEmpty(password) ?
                string.Format("Data Source='{0}{1}'; Max Database Size={2}; Mode='{3}'",
                    database, database.ToLower().EndsWith(".sdf") ? "" : ".sdf", maxDbSize, mode) :
                string.Format("Data Source='{0}{1}'; Password='{2}'; Max Database Size={3}; Mode='{4}'",
               database, database.ToLower().EndsWith(".sdf") ? "" : ".sdf", password, maxDbSize, mode);
        }
    }

    public enum OpenModes
    {
        /// <value>Opens the database as read/write.</value>
        Read_Write,
        /// <value>Opens the database as read-only.</value>
        Read_Only,
        /// <value>Opens the database for exclusive read/write.</value>
        Exclusive,
        /// <value>Opens the database for shared read.</value>
        Shared_Read,
    }

    public static string SdfPath(string connStr)
    {
        // The lazy group captures the text between the quotes after Data Source=.
        return RegexCaptures.ExtractOne("Data Source='(.+?)'", connStr, RegexOptions.IgnoreCase);
    }
}
