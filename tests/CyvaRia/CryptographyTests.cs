/*
 * Checks Cryptography: symmetric encryption of strings and files from a password and a vector
 * text, MD5 hashing of strings, files and streams, and the refusal of missing keys and files. Each
 * test uses a random temp directory created in the constructor and removed in Dispose.
 * TrimTrailingEq is a static switch, so the tests that set it restore false in finally blocks to
 * keep the other tests unaffected.
 */
using System;
using System.IO;
using System.Linq;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    public class CryptographyTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public CryptographyTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void EncryptsAndDecryptsStringsAndFiles()
        {
            var crypto = new Cryptography("secret", "vector");
            string text = "Ünïcode text, long enough to span several AES blocks: " + new string('x', 100);
            string enc = crypto.Encrypt(text);
            Assert.NotEqual(text, enc);
            // Encryption is deterministic: the instance and the static overload with the same
            // password and vector give the same text.
            Assert.Equal(enc, Cryptography.Encrypt(text, "secret", "vector"));
            Assert.Equal(text, crypto.Decrypt(enc));
            Assert.Equal(text, Cryptography.Decrypt(enc, "secret", "vector"));
            // An empty string encrypts to an empty string.
            Assert.Equal("", crypto.Encrypt(""));

            // Larger than the 512000 byte buffer, so the files go through several reads
            byte[] data = Enumerable.Range(0, 600001).Select(i => (byte)(i * 7)).ToArray();
            string path = Path.Combine(dir, "data.bin");
            File.WriteAllBytes(path, data);
            // EncryptFile and DecryptFile work in place and return the plain data length, 600001
            // here. The encrypted file may be longer, so only its first bytes are compared, and no
            // temporary file may remain in the directory.
            Assert.Equal(data.Length, crypto.EncryptFile(path));
            Assert.NotEqual(data, File.ReadAllBytes(path).Take(data.Length).ToArray());
            Assert.Equal(data.Length, Cryptography.DecryptFile(path, "secret", "vector"));
            Assert.Equal(data, File.ReadAllBytes(path));
            Assert.Single(Directory.GetFiles(dir));
        }

        [Fact]
        public void DecryptsTextWithNulAndWithoutTrailingEquals()
        {
            var crypto = new Cryptography("secret", "vector");
            // A NUL inside the text survives the round trip, so decryption does not cut the string
            // at the first NUL.
            Assert.Equal("a\0b", crypto.Decrypt(crypto.Encrypt("a\0b")));
            Cryptography.TrimTrailingEq = true;
            try
            {
                string enc = crypto.Encrypt("abc");
                // With TrimTrailingEq on, the Base64 padding is left off the output, and Decrypt
                // still accepts the result.
                Assert.DoesNotContain("=", enc);
                Assert.Equal("abc", crypto.Decrypt(enc));
            }
            finally
            {
                Cryptography.TrimTrailingEq = false;
            }
        }

        [Fact]
        public void HashesStringsFilesAndStreamsWithMd5()
        {
            string path = Path.Combine(dir, "abc.txt");
            File.WriteAllText(path, "abc");
            Assert.Equal("kAFQmDzST7DWlj99KOF/cg==", Cryptography.CalculateMD5Hash("abc"));
            Assert.Equal("kAFQmDzST7DWlj99KOF/cg==", Cryptography.GetMD5HashFromFile(path));
            using (var stream = new MemoryStream(new byte[] { 97, 98, 99 }))
            {
                // The stream is hashed from its start even though Position is 2, which gives the
                // same digest as the whole string.
                stream.Position = 2;
                Assert.Equal("kAFQmDzST7DWlj99KOF/cg==", Cryptography.CalculateMD5Hash(stream));
            }
            Cryptography.TrimTrailingEq = true;
            try
            {
                // The switch also strips padding from hashes: the two trailing = signs are
                // dropped.
                Assert.Equal("kAFQmDzST7DWlj99KOF/cg", Cryptography.CalculateMD5Hash("abc"));
            }
            finally
            {
                Cryptography.TrimTrailingEq = false;
            }
        }

        [Fact]
        public void RefusesMissingKeysAndFiles()
        {
            // An empty or null password or vector is refused at construction.
            Assert.Throws<ArgumentException>(() => new Cryptography("", "iv"));
            Assert.Throws<ArgumentException>(() => new Cryptography("pass", null));
            var crypto = new Cryptography("pass", "iv");
            Assert.Throws<FileNotFoundException>(() => crypto.EncryptFile(Path.Combine(dir, "none")));
            Assert.Throws<FileNotFoundException>(() => crypto.DecryptFile(Path.Combine(dir, "none")));

            // A file that isn't encrypted is left as it was
            string plain = Path.Combine(dir, "plain.txt");
            File.WriteAllText(plain, "not encrypted");
            // Decrypting plain text throws, and the file keeps its content with no leftover file
            // beside it.
            Assert.ThrowsAny<Exception>(() => crypto.DecryptFile(plain));
            Assert.Equal("not encrypted", File.ReadAllText(plain));
            Assert.Single(Directory.GetFiles(dir));
        }
    }
}
