/*
 * Holds named query sets and renders their queries on request. Sets are read from a text file of
 * "name = query; query" lines or from a binary-serialized SqlBuilder, and can be saved in that
 * binary form. The default file is the entry executable's path with .exe changed to .sql or .bsql.
 * The indexers and the GetQuery and GetQueries overloads all resolve a name to its QuerySet, then
 * return one rendered query or all of them.
 */
namespace CyvaRia;

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;

[Serializable]
public class SqlBuilder
{
    /// <summary>
    /// Static, so it is shared by every instance and is not written to the binary file; Query reads
    /// it on each render to replace single quotes.
    /// </summary>
    private static string quote = "''";
    public static string Quote
    {
        get => quote;
        set => quote = value;
    }

    private readonly Dictionary<string, QuerySet> querySet;

    public SqlBuilder()
    {
        // Initializes a query set

        querySet = [];
    }

    public bool LoadText(string path)
    {
        // Parses a predefined query set

        using StreamReader sr = new(path);
        string curLine = sr.ReadLine();
        while (curLine != null)
        {
            // Empty lines and lines starting with #, -- or // are skipped. Leading spaces are not
            // trimmed, so an indented comment is parsed as a query line.
            if (curLine.Length > 0 &&
                !curLine.StartsWith("#") &&
                !curLine.StartsWith("--") &&
                !curLine.StartsWith("//"))
            {
                // Only the first '=' splits the name from the queries, so the queries may contain
                // '='.
                int i = curLine.IndexOf("=");
                if (i < 0)
                {
                    throw new FormatException("Format for each non-comment line must be: name = querys");
                }

                // A name that appears again replaces the earlier set.
                querySet[curLine.Substring(0, i).Trim()] = new QuerySet(curLine.Substring(i + 1).Trim());
            }
            curLine = sr.ReadLine();
        }
        // Returns true on success; a malformed line throws instead.
        return true;
    }

    public static SqlBuilder LoadBinary(string path)
    {
        // The binder limits which types the formatter may create while reading the file.
        IFormatter formatter = new BinaryFormatter { Binder = new QuerySetBinder() };
        using Stream stream = new FileStream(
                  path, FileMode.Open, FileAccess.Read, FileShare.Read);
        SqlBuilder sql = (SqlBuilder)formatter.Deserialize(stream);
        stream.Close();

        return sql;
    }

    public bool SaveBinary(string path)
    {
        IFormatter formatter = new BinaryFormatter();
        Stream stream = new FileStream(
                  path, FileMode.Create, FileAccess.Write, FileShare.None);
        // The whole instance, including the name-to-set dictionary, is written.
        formatter.Serialize(stream, this);
        stream.Close();

        return true;
    }

    private static string DefaultPath(bool binary)
    {
        string path = Misc.ExePath;
        // Only a trailing .exe, in any case, is replaced; other paths come back unchanged.
        return binary ? Regex.Replace(path, @"\.exe$", ".bsql", RegexOptions.IgnoreCase) : Regex.Replace(path, @"\.exe$", ".sql", RegexOptions.IgnoreCase);
    }

    public string this[string index] => this[index, 0];

    /// <summary>
    /// keyVal holds alternating names and values, e.g. this["find", "id", "5"] renders query 0 of
    /// "find" with {id} set to 5.
    /// </summary>
    public string this[string index, params string[] keyVal] => GetQuery(index, BuildHashtable(keyVal), null, 0);

    /// <summary>
    /// Unlike GetQuery, an out-of-range qIndex throws here instead of returning "".
    /// </summary>
    public string this[string index, int qIndex] => GetQueries(index, null, null)[qIndex];

    public string[] GetQueries(string index)
    {
        return GetQueries(index, null, null);
    }

    public string GetQuery(string index, int qIndex)
    {
        return GetQuery(index, null, null, qIndex);
    }

    public string GetQuery(string index)
    {
        return GetQuery(index, null, null, 0);
    }

    public string[] GetQueries(string index, Dictionary<string, string> substitutions)
    {
        return GetQueries(index, substitutions, null);
    }

    public string GetQuery(string index, Dictionary<string, string> substitutions, int qIndex)
    {
        return GetQuery(index, substitutions, null, qIndex);
    }

    public string GetQuery(string index, Dictionary<string, string> substitutions)
    {
        return GetQuery(index, substitutions, null, 0);
    }

    public string[] GetQueries(string index,
                                Dictionary<string, string> substitutions,
                                Dictionary<string, string> filters)
    {
        // An unknown name throws KeyNotFoundException from the dictionary.
        QuerySet set = querySet[index];
        return set.GetQueries(substitutions, filters);
    }

    public string GetQuery(string index,
                            Dictionary<string, string> substitutions,
                            Dictionary<string, string> filters,
                            int qIndex)
    {
        QuerySet set = querySet[index];
        string[] queries = set.GetQueries(substitutions, filters);
        // Every query in the set is rendered first; an out-of-range qIndex then yields "".
        return qIndex >= 0 && qIndex < queries.Length ? queries[qIndex] : "";
    }

    public string GetQuery(string index,
                            Dictionary<string, string> substitutions,
                            Dictionary<string, string> filters)
    {
        return GetQuery(index, substitutions, filters, 0);
    }

    public bool LoadText()
    {
        return LoadText(DefaultPath(false));
    }

    public static SqlBuilder LoadBinary()
    {
        return LoadBinary(DefaultPath(true));
    }

    public bool SaveBinary()
    {
        return SaveBinary(DefaultPath(true));
    }

    public static Dictionary<string, string> BuildHashtable(params string[] keyVal)
    {
        Dictionary<string, string> subst = new(keyVal.Length / 2);
        // Stopping at Length - 1 ignores an unpaired last name, so ("id", "5", "n") gives {id: 5}.
        // A repeated name keeps its last value.
        for (int i = 0; i < keyVal.Length - 1; i += 2)
        {
            subst[keyVal[i]] = keyVal[i + 1];
        }
        return subst;
    }

    // Restricts deserialization to the query set types and generic collections of them
    private sealed class QuerySetBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Type.GetType returns null rather than throwing when the type cannot be found, and a
            // null type is then rejected.
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException("Type not allowed: " + typeName);
            }
            return type;
        }

        /// <summary>
        /// Arrays are judged by their element type, and generic types by every argument plus their
        /// definition. E.g. Dictionary&lt;string, QuerySet&gt; passes because string, QuerySet and
        /// the System.Collections.Generic definition each pass.
        /// </summary>
        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                foreach (Type arg in type.GetGenericArguments())
                {
                    if (!IsAllowed(arg))
                    {
                        return false;
                    }
                }
                type = type.GetGenericTypeDefinition();
            }
            return type == typeof(string) ||
                type.Assembly == typeof(SqlBuilder).Assembly ||
                (type.Assembly == typeof(string).Assembly && type.Namespace == "System.Collections.Generic");
        }
    }
}
