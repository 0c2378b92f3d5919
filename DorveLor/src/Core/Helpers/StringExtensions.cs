using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DorveLor.Core.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Key of the encrypted registration QR codes.
        /// </summary>
        private const string _key = "<qr-code-encryption-key>";

        /// <summary>
        /// Decrypts base64 text whose first 16 bytes are the IV, with AES-256-CBC (PKCS7) under the
        /// SHA-256 of the key, into UTF-8 text.
        /// </summary>
        public static string AesDecryption(this string cipherText)
        {
            var data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(_key));
                aes.IV = data.AsSpan(0, 16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                using (var input = new MemoryStream(data, 16, data.Length - 16))
                using (var crypto = new CryptoStream(input, decryptor, CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
