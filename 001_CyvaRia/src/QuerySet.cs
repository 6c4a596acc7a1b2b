/*
 * Turns SQL templates with named {placeholder} tags into finished strings. Query rewrites each tag
 * to a numbered format item when it is constructed. When rendered, it fills those items from a
 * name-to-value dictionary, replacing single quotes with SqlBuilder.Quote, and can append a where
 * or and clause. QuerySet splits a semicolon-separated list into Query objects and renders all of
 * them with the same substitutions and filters.
 */
namespace CyvaRia;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

[Serializable]
public class Query
{
    /// <summary>
    /// Placeholder names in order of appearance; a repeated name is stored again, and each name's
    /// position in this list is the format index it gets.
    /// </summary>
    private readonly List<string> map;             // Substitutions map
    private readonly string query = "";            // Raw query

    public Query(string query)
    {
        // Build parameters map

        map = [];
        Regex r = new(@"{([\w\-]+)}", RegexOptions.IgnoreCase);
        for (Match m = r.Match(query); m.Success; m = m.NextMatch())
        {
            CaptureCollection c = m.Groups[1].Captures;
            for (int i = 0; i < c.Count; i++)
            {
                map.Add(c[i].Value);
            }
        }

        // Replace variables sets with special index tags

        this.query = query;

        // E.g. "select * from t where id={id} and n={name}" gives map [id, name] and query "select
        // * from t where id={0} and n={1}". A repeated {id} is rewritten in the first pass, so its
        // later entries find nothing left to replace.
        for (int i = 0; i < map.Count; i++)
        {
            this.query = Regex.Replace(this.query, @"(?<={)" + map[i] + @"(?=})",
                i.ToString());
        }
    }

    public string ToString(Dictionary<string, string> subst)
    {
        return ToString(subst, "");
    }

    public string ToString(Dictionary<string, string> subst, string filter)
    {
        // Find the correct substitution params

        List<string> strSubst = [];

        // With no placeholders a null dictionary is accepted, since the loop below never reads it.
        if (map.Count > 0 && subst == null)
        {
            throw new NullReferenceException("The querys needs substitution params");
        }

        foreach (string key in map)
        {
            if (!subst.ContainsKey(key))
            {
                throw new ArgumentException("Missing required parameter " + key);
            }
            // Values are added in map order so each one's index matches its format item.
            strSubst.Add(subst[key].Replace("'", SqlBuilder.Quote));
        }

        // Replace substitution

        StringBuilder sbQuery = new();
        // The stored query is a composite format string, so any other brace in the raw text is
        // read as a format item too.
        sbQuery.AppendFormat(query, strSubst.ToArray());
        if (!string.IsNullOrEmpty(filter) && !query.StartsWith("insert ", StringComparison.OrdinalIgnoreCase))
        {
            // The test runs on the rendered text, so a "where" between spaces inside a substituted
            // value also selects " and ".
            if (Regex.IsMatch(sbQuery.ToString(), @"\swhere\s", RegexOptions.IgnoreCase))
            {
                sbQuery.Append(" and ");
            }
            else
            {
                sbQuery.Append(" where ");
            }

            sbQuery.Append(filter);
        }
        return sbQuery.ToString();
    }

    public string ToString(Dictionary<string, string> subst, Dictionary<string, string> filter)
    {
        // Find the correct substitution params

        List<string> strSubst = [];

        if (map.Count > 0 && subst == null)
        {
            throw new NullReferenceException("The querys needs substitution params");
        }

        foreach (string key in map)
        {
            if (!subst.ContainsKey(key))
            {
                throw new ArgumentException("Missing required parameter " + key);
            }
            strSubst.Add(subst[key].Replace("'", SqlBuilder.Quote));
        }

        // Replace substitution

        StringBuilder sbQuery = new();
        sbQuery.AppendFormat(query, strSubst.ToArray());
        if (filter != null && filter.Count > 0 && !query.StartsWith("insert ", StringComparison.OrdinalIgnoreCase))
        {
            if (Regex.IsMatch(sbQuery.ToString(), @"\swhere\s", RegexOptions.IgnoreCase))
            {
                sbQuery.Append(" and ");
            }
            else
            {
                sbQuery.Append(" where ");
            }
            // Each pair becomes key='value' followed by " and ". Removing the last four characters
            // drops the final "and ", so {a:1, b:x} yields " where a='1' and b='x' ".
            foreach (KeyValuePair<string, string> kpv in filter)
            {
                sbQuery.AppendFormat("{0}='{1}' and ", kpv.Key, kpv.Value.Replace("'", SqlBuilder.Quote));
            }
            // remove trailing "and" operator
            sbQuery.Remove(sbQuery.Length - 4, 4);
        }
        return sbQuery.ToString();
    }
}

[Serializable]
public class QuerySet
{
    private readonly Query[] queries;

    public QuerySet(string queryList)
    {
        // Every ';' separates queries, and a trailing ';' leaves an empty query at the end.
        string[] rawQueries = queryList.Split([';']);

        queries = new Query[rawQueries.Length];
        for (int i = 0; i < rawQueries.Length; i++)
        {
            queries[i] = new Query(rawQueries[i].Trim());
        }
    }

    public string[] GetQueries()
    {
        // Passing null substitutions works only for queries without placeholders.
        return GetQueries(null, null);
    }

    public string[] GetQueries(Dictionary<string, string> substitutions)
    {
        return GetQueries(substitutions, null);
    }

    public string[] GetQueries(Dictionary<string, string> substitutions,
                                Dictionary<string, string> filters)
    {
        string[] result = new string[queries.Length];
        for (int i = 0; i < queries.Length; i++)
        {
            result[i] = queries[i].ToString(substitutions, filters);
        }
        return result;
    }
}
