/*
 * Checks the language string table, which is read from a key=value text file whose name ends in a
 * language suffix.
 */
using System;
using System.IO;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    public class LangStringTableTests
    {
        [Fact]
        public void ReadsKeyValueLinesAndGivesUnknownKeysBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string path = Path.Combine(dir, "app.lstr-ES");
                // Keys and values are trimmed and a line without '=' is skipped. An empty value
                // leaves its key undefined. Only the first '=' splits the line, so any later one
                // stays in the value.
                File.WriteAllLines(path, new[] { "  hello  =  hola  ", "# no equals sign", "empty =", "bye=adiós = ciao" });
                var table = new LangStringTable(path, false);
                // The language code "ES" comes from the file name's suffix; a name without one,
                // such as app.txt, raises FormatException.
                Assert.Equal("ES", table.Language);
                Assert.Equal("hola", table["hello"]);
                Assert.Equal("adiós = ciao", table["bye"]);
                Assert.False(table.Exists("empty"));
                // An unknown key comes back unchanged as its own text.
                Assert.Equal("unknown key", table["unknown key"]);
                Assert.Throws<FormatException>(() => new LangStringTable(Path.Combine(dir, "app.txt"), false));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
