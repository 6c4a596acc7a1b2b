/*
 * Keeps a licensee name in LicenseFile as Base64 TripleDES ciphertext, a hyphen, and the Base64
 * MD5 of the plain name. Key derives the cipher key from the executable name, and AppGuid supplies
 * the IV from the entry assembly's GUID. Name's setter, Name's getter (through ExtractName) and
 * Generate therefore interoperate only when Generate gets that same name and GUID. IsValid asks
 * whether a non-empty name can be recovered.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace CyvaRia
{
	public static class LiteLicense
	{
		public static readonly string LicenseFile = Misc.GetCommonPath("key");

        private static Guid AppGuid
        {
            get
            {
                try
                {
                    // Only the first GuidAttribute is used. A missing attribute, a null entry
                    // assembly or a malformed GUID all surface as the InvalidOperationException
                    // below.
                    var attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(GuidAttribute), true);
                    string guidString = ((GuidAttribute)attributes[0]).Value;
                    
                    return new Guid(guidString);
                }
                catch
                {
                    throw new InvalidOperationException("Can not find application GUID");
                }
            }
        }
        
        private static byte[] Key
        {
            get
            {
                int keySize = new TripleDESCryptoServiceProvider().KeySize / 8;
                string name = Misc.ExeName;
                // The name's bytes repeat cyclically to fill the key. With the default 24-byte
                // TripleDES key and the name "Tool" (24 % 4 == 0), a comma is appended, giving
                // "Tool,Tool,Tool,Tool,Tool". An empty name makes the modulo throw.
                var keyData = new UTF8Encoding().GetBytes(name + (keySize % name.Length == 0 ? "," : ""));
                var key = new byte[keySize];
                
                for (int i = 0; i < key.Length; ++i)
                    key[i] = keyData[i % keyData.Length];

                return key;
            }
        }

        public static string CalcMD5(string input)
        {
            MD5 hasher = MD5.Create();
            byte[] data = hasher.ComputeHash(Encoding.UTF8.GetBytes(input));
            return Convert.ToBase64String(data);
        }

        public static string ExtractName(string cont)
        {
            // This is fetched outside the try, so a missing application GUID escapes as an
            // exception instead of yielding an empty name.
            byte[] infoString = AppGuid.ToByteArray();
            try
            {
                // The first hyphen is the separator, because the Base64 part cannot contain one.
                int pSeparator = cont.IndexOf("-");
                if (pSeparator == -1)
                    return "";

                string encoded = cont.Substring(0, pSeparator);

                var buffer = new MemoryStream(Convert.FromBase64String(encoded));
                var dec = new CryptoStream(buffer, new TripleDESCryptoServiceProvider().CreateDecryptor(Key, infoString),
                                            CryptoStreamMode.Read);

                // The array is sized to the ciphertext, which is longer than the padded-off
                // plaintext, so trailing bytes that are never read stay zero.
                var encr = new byte[buffer.Length];

                dec.Read(encr, 0, encr.Length);

                string res1 = Encoding.UTF8.GetString(encr);

                int pZero = res1.IndexOf('\0');
                // Text up to the first NUL is returned without the MD5 check. Only a result with
                // no NUL is verified against the hash after the hyphen.
                if (pZero >= 0)
                    return res1.Substring(0, pZero); // old key

                string md5 = cont.Substring(pSeparator + 1, cont.Length - pSeparator - 1);

                if (CalcMD5(res1) == md5)
                    return res1;
                
                return "";
            }
            catch
            {
            }
            return "";
        }

        public static string Name
        {
            get
            {
                string cont;
                try
                {
                    using (var sr = new StreamReader(LicenseFile))
                    {
                        cont = sr.ReadToEnd();
                    }
                }
                catch
                {
                    // An unreadable or missing file means no license, which is reported as an
                    // empty name.
                    return "";
                }

                return ExtractName(cont);
            }

            set
            {
                if (!Directory.Exists(Path.GetDirectoryName(LicenseFile)))
                    Directory.CreateDirectory(Path.GetDirectoryName(LicenseFile));

                var buffer = new MemoryStream();
                var enc = new CryptoStream(buffer, new TripleDESCryptoServiceProvider().CreateEncryptor(Key, AppGuid.ToByteArray()), CryptoStreamMode.Write);
                var data = Encoding.UTF8.GetBytes(value);

                enc.Write(data, 0, data.Length);
                enc.FlushFinalBlock();

                var encr = buffer.ToArray();
                enc.Close();
                buffer.Close();
                string res1 = Convert.ToBase64String(encr);

                using (var sw = new StreamWriter(LicenseFile))
                {
                    sw.Write(res1);
                    sw.Write("-");
                    // The hash is taken over the plain name, matching what ExtractName compares
                    // against.
                    sw.Write(CalcMD5(value));
                }
            }
        }

        public static bool IsValid
        {
            get
            {
                return (!string.IsNullOrEmpty(Name));
            }
        }

        public static bool Delete()
        {
            try
            {
                if (File.Exists(LicenseFile))
                    File.Delete(LicenseFile);

                // Returns true also when there was no file to delete.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the same ciphertext-hyphen-hash string that Name's setter writes, but from a
        /// caller-supplied application name and GUID, and without touching the file.
        /// </summary>
        public static string Generate(string application, Guid guid, string name)
        {
            int keySize = new TripleDESCryptoServiceProvider().KeySize / 8;
            var keyData = new UTF8Encoding().GetBytes(application + (keySize % application.Length == 0 ? "," : ""));
            var key = new byte[keySize];

            for (int i = 0; i < key.Length; ++i)
                key[i] = keyData[i % keyData.Length];

            var buffer = new MemoryStream();
            var enc = new CryptoStream(buffer, new TripleDESCryptoServiceProvider().CreateEncryptor(key, guid.ToByteArray()), CryptoStreamMode.Write);
            var data = Encoding.UTF8.GetBytes(name);

            enc.Write(data, 0, data.Length);
            enc.FlushFinalBlock();

            var encr = buffer.ToArray();
            enc.Close();
            buffer.Close();
            string res1 = Convert.ToBase64String(encr);

            return string.Format("{0}-{1}", res1, CalcMD5(name));
        }
	}
}
