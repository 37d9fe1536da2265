/*
 * Joins service addresses, removes characters that are not allowed in file names, and encrypts
 * strings with AES under a key derived from a password.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LDOfficeCore.util
{
    public static class Util
    {
        /// <summary>Joins a base address and a relative path with exactly one slash between them.</summary>
        public static string UrlCombine(string baseUrl, string relative)
        {
            return baseUrl.TrimEnd('/') + "/" + relative.TrimStart('/');
        }
    }

    public static class FileUtil
    {
        public static string StripIllegalChars(string name)
        {
            // Removes every character that is invalid on the current platform; a name made only of
            // such characters becomes empty.
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c.ToString(), "");
            return name;
        }
    }

    /// <summary>AES with a key derived from the password; the salt travels in front of the cipher text.</summary>
    public static class Crypt
    {
        public static string EncryptString(string value, string password)
        {
            // A new random salt on each call makes the same text and password encrypt differently
            // each time.
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            using (Aes aes = CreateAes(password, salt))
            using (MemoryStream output = new MemoryStream())
            {
                // The salt is written ahead of the cipher text, so DecryptString reads it back
                // from the first 16 bytes.
                output.Write(salt, 0, salt.Length);
                // Disposing the CryptoStream writes the final padded block; MemoryStream.ToArray
                // still works after the stream is closed.
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(value);
                    crypto.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string DecryptString(string value, string password)
        {
            byte[] data = Convert.FromBase64String(value);
            byte[] salt = new byte[16];
            // Input that decodes to fewer than 16 bytes throws here.
            Array.Copy(data, salt, salt.Length);
            using (Aes aes = CreateAes(password, salt))
            using (MemoryStream input = new MemoryStream(data, salt.Length, data.Length - salt.Length))
            using (CryptoStream crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (StreamReader reader = new StreamReader(crypto, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static Aes CreateAes(string password, byte[] salt)
        {
            // PBKDF2 with 10000 iterations; successive GetBytes calls give consecutive bytes, so
            // the first 32 form an AES-256 key and the next 16 form the IV, and no IV needs to be
            // stored.
            Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(password, salt, 10000);
            Aes aes = Aes.Create();
            aes.Key = derive.GetBytes(32);
            aes.IV = derive.GetBytes(16);
            return aes;
        }
    }
}
