/*
 * Checks the named-query store. Queries are loaded from a text or binary file, {key} placeholders
 * are filled with values whose quotes are doubled, and several statements can be split at ';'.
 * Filters are appended as extra where conditions. The constructor makes a fresh temporary
 * directory and Dispose deletes it, so each test's files stay apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    public class SqlBuilderTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SqlBuilderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private SqlBuilder LoadSample()
        {
            string path = Path.Combine(dir, "queries.sql");
            // Blank lines and lines starting with #, -- or // are skipped. Every other line is
            // name = query, and ';' separates several statements under one name.
            File.WriteAllLines(path, new[] {
                "# comments and blank lines are skipped",
                "",
                "-- another comment",
                "// and another",
                "byname = select * from people where name = '{name}';select count(*) from people",
                "all = select * from people",
                "add = insert into people (name, town) values ('{name}', '{town}')" });
            var sql = new SqlBuilder();
            Assert.True(sql.LoadText(path));
            return sql;
        }

        [Fact]
        public void LoadsQueriesFromTextAndSubstitutesValues()
        {
            var sql = LoadSample();
            // The indexer takes a query name and then key and value pairs. Substituted values get
            // their quotes doubled but no quotes added, since the quotes are already in the
            // template.
            Assert.Equal("select * from people where name = 'O''Neil'", sql["byname", "name", "O'Neil"]);
            Assert.Equal("select count(*) from people",
                sql.GetQuery("byname", SqlBuilder.BuildHashtable("name", "x"), 1));
            Assert.Equal(2, sql.GetQueries("byname", SqlBuilder.BuildHashtable("name", "x")).Length);
            Assert.Equal("insert into people (name, town) values ('Ann', 'Rome')",
                sql.GetQuery("add", SqlBuilder.BuildHashtable("town", "Rome", "name", "Ann")));
            Assert.Equal("select * from people", sql["all"]);
            Assert.Equal("select * from people where name='O''Neil' and town='Rome' ",
                sql.GetQuery("all", null, SqlBuilder.BuildHashtable("name", "O'Neil", "town", "Rome")));
            Assert.Equal("select * from people where name = 'a' and town='b' ",
                sql.GetQuery("byname", SqlBuilder.BuildHashtable("name", "a"), SqlBuilder.BuildHashtable("town", "b")));
        }

        [Fact]
        public void QueryAddsAStringFilter()
        {
            var subst = SqlBuilder.BuildHashtable("id", "1");
            // A string filter follows an existing where with and, or opens a new where; inserts
            // are left without it, and the keywords match in either case.
            Assert.Equal("select * from t where id = 1 and a > 2", new Query("select * from t where id = {id}").ToString(subst, "a > 2"));
            Assert.Equal("select * from t where a > 2", new Query("select * from t").ToString(null, "a > 2"));
            Assert.Equal("insert into t values (1)", new Query("insert into t values ({id})").ToString(subst, "a > 2"));
            Assert.Equal("SELECT * FROM t WHERE id = 1 and a > 2", new Query("SELECT * FROM t WHERE id = {id}").ToString(subst, "a > 2"));
            Assert.Equal("INSERT INTO t VALUES (1)", new Query("INSERT INTO t VALUES ({id})").ToString(subst, "a > 2"));
            // The where clause is found even after a line break.
            Assert.Equal("select * from t\nwhere id = 1 and a='2' ",
                new Query("select * from t\nwhere id = {id}").ToString(subst, SqlBuilder.BuildHashtable("a", "2")));
        }

        [Fact]
        public void AKeyEndingAnotherKeyIsReplacedOnlyInItsOwnPlace()
        {
            // "{pid}" ends in "id}" but keeps its own value, 2, while "{id}" gets 1.
            Assert.Equal("select * from t where id = 1 and pid = 2",
                new Query("select * from t where id = {id} and pid = {pid}").ToString(SqlBuilder.BuildHashtable("id", "1", "pid", "2")));
        }

        [Fact]
        public void SplitQueriesAreTrimmedSoInsertsGetNoFilter()
        {
            // The space after ';' is trimmed, so the second statement starts with insert and gets
            // no filter.
            var set = new QuerySet("select * from t; insert into t (a) values ('{v}')");
            Assert.Equal("insert into t (a) values ('v')",
                set.GetQueries(SqlBuilder.BuildHashtable("v", "v"), SqlBuilder.BuildHashtable("f", "1"))[1]);
        }

        [Fact]
        public void RefusesMissingParametersAndBadLines()
        {
            var sql = LoadSample();
            // The add query also needs town, and the missing key gives ArgumentException.
            Assert.Throws<ArgumentException>(() => sql.GetQuery("add", SqlBuilder.BuildHashtable("name", "a")));
            // Asking for add with no substitutions at all throws NullReferenceException, which the
            // test pins.
            Assert.Throws<NullReferenceException>(() => sql["add"]);
            Assert.Throws<KeyNotFoundException>(() => sql["none"]);

            string path = Path.Combine(dir, "bad.sql");
            File.WriteAllText(path, "no equals sign here");
            // A line without '=' makes LoadText throw rather than return false.
            Assert.Throws<FormatException>(() => new SqlBuilder().LoadText(path));
        }

        [Fact]
        public void SavesAndLoadsBinaryAndRefusesOtherTypes()
        {
            string path = Path.Combine(dir, "queries.bsql");
            // SaveBinary and LoadBinary carry the whole store through the binary formatter and
            // back.
            Assert.True(LoadSample().SaveBinary(path));
            var loaded = SqlBuilder.LoadBinary(path);
            Assert.Equal("select * from people where name = 'x'", loaded["byname", "name", "x"]);

            string other = Path.Combine(dir, "other.bsql");
            using (var stream = File.Create(other))
            {
                // A hashtable is valid serialised data but not a stored query set, so LoadBinary
                // refuses it.
                new BinaryFormatter().Serialize(stream, new System.Collections.Hashtable { { "a", 1 } });
            }
            Assert.Throws<SerializationException>(() => SqlBuilder.LoadBinary(other));
        }
    }
}
