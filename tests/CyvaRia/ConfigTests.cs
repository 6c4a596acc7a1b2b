/*
 * Checks Config, a key-value store kept in a file, and Config2, which reads through a user file
 * and a system file in a chosen order. Each test works in its own random temp directory, created
 * in the constructor and deleted with its contents in Dispose. Files are written by one Config and
 * read back by a fresh one, so each check covers what actually reached the disk.
 */
using System;
using System.IO;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    public class ConfigTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ConfigTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StoresPlainAndCategoryKeysInAnXmlFile()
        {
            string path = Path.Combine(dir, "app.ini");
            var conf = new Config(path);
            conf["name"] = "demo";
            conf["count"] = "42";
            conf["db", "host"] = "localhost";
            Assert.True(conf.Save());

            var read = new Config(path, false);
            Assert.True(read.IsLoaded);
            Assert.Equal("demo", read["name"]);
            Assert.Equal("localhost", read["db", "host"]);
            // A missing key reads as the empty string, not null.
            Assert.Equal("", read["missing"]);
            Assert.Equal(42, read.Get("count", 0));
            // Get falls back to its default both for a missing key and for a value that doesn't
            // parse as the default's type. Here name holds demo, so 7 comes back.
            Assert.Equal(7, read.Get("name", 7));
            Assert.Equal(3, read.Get("missing", 3));
            Assert.Equal("localhost", read.Get("db", "host", "none"));
            var hash = read.BuildHash();
            // BuildHash flattens categories into category::key entries, so two plain keys and one
            // category key give 3 entries.
            Assert.Equal(3, hash.Count);
            Assert.Equal("42", hash["count"]);
            Assert.Equal("localhost", hash["db::host"]);
        }

        [Fact]
        public void NullRemovesKeysAndEmptyCategories()
        {
            var conf = new Config(Path.Combine(dir, "app.ini"));
            conf["a"] = "1";
            conf["cat", "x"] = "2";
            conf["cat", "y"] = "3";
            // Setting null deletes a key, and removing a category's last key drops the category
            // too, which leaves an empty hash.
            conf["a"] = null;
            conf["cat", "x"] = null;
            Assert.Equal("3", conf["cat", "y"]);
            Assert.Single(conf.BuildHash());
            conf["cat", "y"] = null;
            Assert.Empty(conf.BuildHash());
        }

        [Fact]
        public void AutoSaveWritesEachChangeAndReadOnlyRefusesThem()
        {
            string path = Path.Combine(dir, "app.ini");
            // With AutoSave, each assignment writes the file at once, so a fresh Config reads
            // saved without any Save call.
            var conf = new Config(path) { AutoSave = true };
            conf["k"] = "saved";
            Assert.Equal("saved", new Config(path, false)["k"]);

            conf.ReadOnly = true;
            // Turning ReadOnly on also turns AutoSave off. After that, both setters and Save
            // throw, and the stored value is kept.
            Assert.False(conf.AutoSave);
            Assert.Throws<NotSupportedException>(() => conf["k"] = "x");
            Assert.Throws<NotSupportedException>(() => conf["c", "k"] = "x");
            Assert.Throws<NotSupportedException>(() => conf.Save());
            Assert.Equal("saved", conf["k"]);
        }

        [Fact]
        public void DropsADocumentWithAnotherRoot()
        {
            string path = Path.Combine(dir, "other.xml");
            File.WriteAllText(path, "<Other><k>v</k></Other>");
            var conf = new Config(path, false);
            // A file whose root element is not the one Config expects is not loaded. The Config
            // starts empty and still accepts new values.
            Assert.False(conf.IsLoaded);
            Assert.Equal("", conf["k"]);
            conf["k"] = "new";
            Assert.Equal("new", conf["k"]);
        }

        [Fact]
        public void LoadDefaultOfAMissingFileLeavesAnEmptyConfig()
        {
            string path = Path.Combine(dir, "app.ini");
            new Config(path) { AutoSave = true }["k"] = "v";
            var conf = new Config(path, false);
            // LoadDefault of a missing file returns false and drops what the constructor had read
            // from app.ini, leaving the Config empty but writable.
            Assert.False(conf.LoadDefault(Path.Combine(dir, "missing.ini")));
            Assert.Empty(conf.BuildHash());
            conf["k"] = "new";
            Assert.Equal("new", conf["k"]);
        }

        [Fact]
        public void Config2FallsBackBetweenUserAndSystemFiles()
        {
            string upath = Path.Combine(dir, "user.ini");
            string spath = Path.Combine(dir, "sys.ini");
            var sys = new Config(spath);
            sys["both"] = "sys";
            sys["sysonly"] = "sys";
            sys["c", "k"] = "sys";
            sys.Save();
            var user = new Config(upath);
            user["both"] = "user";
            user["useronly"] = "user";
            // An empty user value counts as unset, so sysonly still reads the system value.
            user["sysonly"] = "";
            user.Save();

            var conf = new Config2(upath, spath);
            Assert.Equal("user", conf["both"]);
            Assert.Equal("sys", conf["sysonly"]);
            Assert.Equal("sys", conf["c", "k"]);
            Assert.Equal(5, conf.Get("missing", 5));

            // With UserFirst false, the system file is consulted first, and writes are refused
            // with NotSupportedException.
            conf.UserFirst = false;
            Assert.Equal("sys", conf["both"]);
            Assert.Equal("user", conf["useronly"]);
            Assert.Throws<NotSupportedException>(() => conf["new"] = "x");

            conf.UserFirst = true;
            // Writes go only to the user file, even for c::k, which first came from the system
            // file; the system file is left unchanged.
            conf["new"] = "written";
            conf["c", "k"] = "mine";
            Assert.True(conf.Save());
            Assert.Equal("written", new Config(upath, false)["new"]);
            Assert.Equal("mine", new Config(upath, false)["c", "k"]);
            Assert.Equal("", new Config(spath, false)["new"]);
            Assert.Equal("sys", new Config(spath, false)["c", "k"]);
        }
    }
}
