/*
 * Encrypts and decrypts strings with AES and carries the ciphertext as Base64 text; both
 * directions must be given the same key string.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Calredex.Common.Helpers
{
    internal static class EncryptionHelper
    {
        public static string EncryptString(string key, string plainText)
        {
            byte[] iv = new byte[16]; // Use a zero IV (fixed IV)

            using (Aes aesAlg = Aes.Create())
            {
                // The key's UTF-8 bytes become the AES key, so the string must encode to 16, 24 or
                // 32 bytes or this assignment throws.
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = iv;

                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                byte[] encrypted;

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }

                    // ToArray runs only after the writer and crypto stream are disposed, which
                    // flushes the final padded block; reading earlier would lose that block.
                    encrypted = msEncrypt.ToArray();
                }

                return Convert.ToBase64String(encrypted);
            }
        }

        public static string DecryptString(string key, string cipherText)
        {
            byte[] iv = new byte[16]; // Use a zero IV (fixed IV)
            // Text that is not valid Base64 throws FormatException here, and a wrong key usually
            // surfaces as a CryptographicException when the padding is checked during ReadToEnd.
            var fullCipher = Convert.FromBase64String(cipherText);

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = iv;

                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (var msDecrypt = new MemoryStream(fullCipher))
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (var srDecrypt = new StreamReader(csDecrypt))
                {
                    return srDecrypt.ReadToEnd();
                }
            }
        }
    }
}
