using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace CyvaRia
{
    /// <summary>
    /// Crypto-Hashing Utilities
    /// </summary>
    public class Cryptography
    {
        /// <summary>
        /// Sets whether or not to remove trailing equals signs "=" in crypto BAse64 strings
        /// </summary>
        public static bool TrimTrailingEq = false;

        /// <summary>
        /// Byte to string converter depending on the trailing "=" removal setting
        /// </summary>
        /// <param name="b">bytes</param>
        /// <returns>base-64 string</returns>
        private static string ToBStr(byte[] b)
        {
            // The regex keeps everything before the trailing '=' padding. A 16-byte MD5 hash gives
            // 24 characters ending in "==", trimmed to 22. Decrypt pads the characters back;
            // hashes are not restored.
            if (TrimTrailingEq)
                return RegexCaptures.ExtractOne("^([^=]+)=*$",Convert.ToBase64String(b));
            else
                return Convert.ToBase64String(b);
        }

        /// <summary>
        /// Default constructor - creates the key from a pass string
        /// </summary>
        /// <param name="password">password for enc/dec</param>
        /// <param name="ivstring">string to create the initialization vector from</param>
        public Cryptography(string password, string ivstring)
        {

            // Str2Vec divides by the string length, so an empty string would throw
            // DivideByZeroException there. The static overloads taking strings get no such check.
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(ivstring))
                throw new ArgumentException("Password and IV must be defined");

            key = Pass2Key(password);
            iv = Desc2Iv(ivstring);
        }

        /// <summary>
        /// Convert a string to a byte array of given length
        /// </summary>
        /// <param name="pass">original string to obtain bytes from</param>
        /// <param name="size">target size of the byte array</param>
        /// <returns>The byte array</returns>
        // Will handle pass string size issues, guarantees the required key size
        private static byte[] Str2Vec(string pass, int size)
        {
            // The bytes repeat cyclically up to size, and a longer string is cut to its first size
            // bytes. For example, "abcd" for 16 bytes has 16 % 4 == 0, so it becomes "abcd," and
            // the key is "abcd,abcd,abcd,a". The test counts characters while the repeat uses
            // UTF-8 bytes, and the two differ for non-ASCII text.
            byte[] bPass = new UTF8Encoding().GetBytes(pass + (size % pass.Length == 0 ? "," : "")); // add an extra non-periodical character when approriate, to avoid the reflection security issue
            byte[] k = new byte[size];

            for (int i = 0; i < k.Length; i++)
            {
                k[i] = bPass[i % bPass.Length];
            }
            return k;
        }

        /// <summary>
        /// Create the cipher key from an password string
        /// </summary>
        /// <param name="pass">string to base key on</param>
        /// <returns>The byte array of the key</returns>
        private static byte[] Pass2Key(string pass)
        {

            // The provider's default key size is 256 bits, giving a 32-byte key.
            int keySize = new System.Security.Cryptography.AesCryptoServiceProvider().KeySize;
            return Str2Vec(pass, keySize/8);
            

        }

        /// <summary>
        /// Create the cipher initialization vector from the enc/dec pass string
        /// </summary>
        /// <param name="pass">string to base on</param>
        /// <returns>The byte array of the initialization vector</returns>
        private static byte[] Desc2Iv(string pass)
        {
            // AES blocks are 128 bits, so the IV is 16 bytes.
            int iVSize = new System.Security.Cryptography.AesCryptoServiceProvider().BlockSize;
            return Str2Vec(pass, iVSize/8);
        }

        /// <summary>
        /// Hashes the input string with MD5
        /// </summary>
        /// <param name="input">input data</param>
        /// <returns>Base64-encoded value</returns>
        public static string CalculateMD5Hash(string input)
        {
            MD5 md5 = MD5.Create();
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            return ToBStr(hash) ;
        }

        /// <summary>
        /// Hashes an existing file with MD5
        /// </summary>
        /// <param name="fileName">full path and filename</param>
        /// <returns>Base64-encoded value</returns>
        public static string GetMD5HashFromFile(string fileName)
        {
                // FileShare.Read lets other readers keep the file open while it is hashed.
                System.IO.FileStream file = new System.IO.FileStream(fileName, System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.Read);
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                return ToBStr(retVal);
            
        }

        /// <summary>
        /// Hashes a stream data with MD5
        /// </summary>
        /// <param name="stream"> the stream object</param>
        /// <returns>Base64-encoded value</returns>
        public static string CalculateMD5Hash(System.IO.Stream stream)
        {
            // The whole stream is hashed whatever its position, so it must support seeking. It is
            // left at its end.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(stream);

            return ToBStr(hash);
        }

        /// <summary>
        /// Encrypts a string using already-set key
        /// </summary>
        /// <param name="input">string to encrypt</param>
        /// <returns>Base64-encrypted string</returns>
        public string Encrypt(string input)
        {
            return Encrypt(input, key, iv);
        }

        /// <summary>
        /// Encrypts a string using specific key/vector
        /// </summary>
        /// <param name="input">string to encrypt</param>
        /// <param name="pass">key string</param>
        /// <param name="strIv">initialization vector string</param>
        /// <returns>Base64-encrypted string</returns>
        public static string Encrypt(string input, string pass, string strIv)
        {
            return Encrypt(input, Pass2Key(pass), Desc2Iv(strIv));
        }

        /// <summary>
        /// Encrypts a string using specific key/vector (byte arrays)
        /// </summary>
        /// <param name="input">string to encrypt</param>
        /// <param name="localKey">byte array</param>
        /// <param name="localIv">initializtion vector byte array</param>
        /// <returns>Base64-encrypted string</returns>
        public static string Encrypt(string input, byte[] localKey, byte[] localIv)
        {

            // Empty or null input gives "" without encryption, and Decrypt maps "" back to "", so
            // the round trip holds.
            if (string.IsNullOrEmpty(input))
                return "";

            // Encryption Setup
            MemoryStream msEncrypt = new MemoryStream();
            CryptoStream csEncrypt = new CryptoStream(msEncrypt,
            new System.Security.Cryptography.AesCryptoServiceProvider().CreateEncryptor(localKey, localIv), CryptoStreamMode.Write);

            // Perform Encryption
            byte[] bytesInput = Encoding.UTF8.GetBytes(input);
            csEncrypt.Write(bytesInput, 0, bytesInput.Length);
            // FlushFinalBlock adds the padding block before the bytes are read out. The output is
            // a multiple of 16 bytes: 5 input bytes give 16, and 16 give 32.
            csEncrypt.FlushFinalBlock();
            byte[] bytesOut = msEncrypt.ToArray();

            // close the encryption object
            csEncrypt.Close();

            // close the memstream
            msEncrypt.Close();

            return ToBStr(bytesOut);
        }

        /// <summary>
        /// Decrypt a base64-encoded string using pre-set key/iv
        /// </summary>
        /// <param name="input">data to decrypt</param>
        /// <returns>decrypted string</returns>
        public string Decrypt(string input)
        {
            return Decrypt(input, key, iv);
        }

        /// <summary>
        /// Decrypt a base64-encoded string using specific key/iv
        /// </summary>
        /// <param name="input">data to decrypt</param>
        /// <param name="pass">cipher key string</param>
        /// <param name="strIv">initialzation vector string</param>
        /// <returns>decrypted string</returns>
        public static string Decrypt(string input, string pass, string strIv)
        {
            return Decrypt(input, Pass2Key(pass), Desc2Iv(strIv));
        }

        /// <summary>
        /// Decrypt a base64-encoded string using specific key (byte array)/iv (byte array)
        /// </summary>
        /// <param name="input">data to decrypt</param>
        /// <param name="localKey">cipher key byte array</param>
        /// <param name="localIv">initializtion vector byte array</param>
        /// <returns>decrypted string</returns>
        private static string Decrypt(string input, byte[] localKey, byte[] localIv)
        {

            if (string.IsNullOrEmpty(input))
                return "";

            // Decryption Setup (trailing "=" trimmed by TrimTrailingEq are put back first)
            MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(input.PadRight(input.Length + (4 - input.Length % 4) % 4, '=')));
            CryptoStream csDecrypt = new CryptoStream(msDecrypt,
            new System.Security.Cryptography.AesCryptoServiceProvider().CreateDecryptor(localKey, localIv), CryptoStreamMode.Read);


            // Perform Decryption: the plain text is no longer than the cipher text
            byte[] outputBytes = new byte[msDecrypt.Length];
            int total = 0;
            int count;
            // CryptoStream may return fewer bytes than asked, so reading goes on until it returns
            // 0. Padding is checked on the last read, so a wrong key usually throws here.
            while ((count = csDecrypt.Read(outputBytes, total, outputBytes.Length - total)) > 0)
                total += count;

            // close the decryption object
            csDecrypt.Close();

            // close the memstream
            msDecrypt.Close();

            // Only the bytes actually read are decoded, not the zeroed tail of the buffer.
            return Encoding.UTF8.GetString(outputBytes, 0, total);
        }

        /// <summary>
        /// Encrypts a target file using pre-set key/vector
        /// </summary>
        /// <param name="path">the target complete path</param>
        /// <returns>count of bytes processed</returns>
        public int EncryptFile(string path)
        {
            return EncryptFile(path, key, iv);
        }

        /// <summary>
        /// Encrypts a target file using specific key/vector
        /// </summary>
        /// <param name="path">the target complete path</param>
        /// <param name="pass">specific cipher key</param>
        /// <param name="strIv">specific initializtion vector</param>
        /// <returns>count of bytes processed</returns>
        public static int EncryptFile(string path, string pass, string strIv)
        {
            return EncryptFile(path, Pass2Key(pass), Desc2Iv(strIv));
        }

        /// <summary>
        /// Performs the actual file enc using specific key/vector (byte arrays)
        /// </summary>
        /// <param name="path">the target complete path</param>
        /// <param name="localKey">specific cipher key byte array</param>
        /// <param name="localIv">specific initializtion vector byte array</param>
        /// <returns>count of bytes processed</returns>
        public static int EncryptFile(string path, byte[] localKey, byte[] localIv)
        {

            if (!File.Exists(path))
                throw new FileNotFoundException("File not found", path);

            // The plain file is renamed aside first so the output can take the original name. If a
            // file with the temp name already exists, File.Move throws and nothing has changed
            // yet.
            string temp = path + "_toenc";
            File.Move(path, temp);

            FileStream inStream = new FileStream(temp, FileMode.Open, FileAccess.Read);
            FileStream outStream = new FileStream(path, FileMode.Create, FileAccess.Write);

            CryptoStream cs = new CryptoStream(outStream, new System.Security.Cryptography.AesCryptoServiceProvider().CreateEncryptor(localKey, localIv), CryptoStreamMode.Write);

            byte[] bytes = new byte[BufferSize];
            int count = inStream.Read(bytes, 0, BufferSize);
            int total = 0;

            while (count > 0)
            {
                cs.Write(bytes, 0, count);
                total += count;
                count = inStream.Read(bytes, 0, BufferSize);
            }

            cs.Flush();
            // Closing the CryptoStream writes the final padded block; Flush alone does not.
            cs.Close();
            inStream.Close();
            outStream.Close();

            File.Delete(temp);

            // This counts the plain bytes read, which is fewer than the encrypted file holds by
            // the padding.
            return total;
        }

        /// <summary>
        /// Decrypts a target file using pre-set key/vector
        /// </summary>
        /// <param name="path">the target complete path</param>
        /// <returns>count of bytes processed</returns>
        public int DecryptFile(string path)
        {
            return DecryptFile(path, key, iv);
        }

        /// <summary>
        /// Decrypts a target file using specific key/vector
        /// </summary>
        /// <param name="path">the target complete path</param>
        /// <param name="pass">specific cipher key</param>
        /// <param name="strIv">specific initializtion vector</param>
        /// <returns>count of bytes processed</returns>
        public static int DecryptFile(string path, string pass, string strIv)
        {
            return DecryptFile(path, Pass2Key(pass), Desc2Iv(strIv));
        }

        /// <summary>
        /// Performs the actual file dec using specific key/vector (byte arrays)
        /// </summary>
        /// <param name="path">the target complete path</param>
        /// <param name="localKey">specific cipher key byte array</param>
        /// <param name="localIv">specific initializtion vector byte array</param>
        /// <returns>count of bytes processed</returns>
        private static int DecryptFile(string path, byte[] localKey, byte[] localIv)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("File not found", path);

            // This uses the same rename scheme as EncryptFile, with its own suffix.
            string temp = path + "_todec";
            File.Move(path, temp);

            FileStream inStream = new FileStream(temp, FileMode.Open, FileAccess.Read);
            CryptoStream cs = new CryptoStream(inStream, new System.Security.Cryptography.AesCryptoServiceProvider().CreateDecryptor(localKey, localIv), CryptoStreamMode.Read);
            FileStream outStream = new FileStream(path, FileMode.Create, FileAccess.Write);

            byte[] bytes = new byte[BufferSize];
            int total = 0;

            try
            {
                int count = cs.Read(bytes, 0, BufferSize);

                while (count > 0)
                {
                    outStream.Write(bytes, 0, count);
                    total += count;
                    count = cs.Read(bytes, 0, BufferSize);
                }

                outStream.Flush();
                outStream.Close();
                cs.Close();
                inStream.Close();
            }
            catch
            {
                // A wrong key or a file that isn't encrypted: the file is put back as it was
                outStream.Close();
                inStream.Close();
                // The partial output is deleted first because File.Move does not overwrite, then
                // the encrypted file returns under its name.
                File.Delete(path);
                File.Move(temp, path);
                throw;
            }

            File.Delete(temp);

            // This counts the plain bytes written, which is fewer than the encrypted input held.
            return total;
        }

        /// <summary>
        /// generates a strong key
        /// </summary>
        /// <returns>the key bytes</returns>
        public static byte[] GenerateKey()
        {
            // The key has the provider's default size, 32 bytes, the same length Pass2Key gives,
            // so it fits the byte-array overloads.
            AesCryptoServiceProvider provider = new AesCryptoServiceProvider();
            provider.GenerateKey();
            return provider.Key;
        }

        /// <summary>
        /// generates a strong initialization vector
        /// </summary>
        /// <returns>the initialization vector bytes</returns>
        public static byte[] GenerateIV()
        {
            // The IV is 16 bytes, one AES block.
            AesCryptoServiceProvider provider = new AesCryptoServiceProvider();
            provider.GenerateIV();
            return provider.IV;
        }


        /// <summary>
        /// The file operations buffer size
        /// </summary>
        private const int BufferSize = 512000;

        /// <summary>
        /// The cipher key
        /// </summary>
        private readonly byte[] key;

        /// <summary>
        /// The cipher initializtion vector
        /// </summary>
        private readonly byte[] iv;
    }
}
