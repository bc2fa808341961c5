/*
 * Encrypts and decrypts the local configuration text with AES, storing the ciphertext as Base64.
 * Both directions use the same static Key and IV, so text written by DataFunction.WriteTextToFile
 * reads back through ReadConfig's file loaders.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CommonUtils
{
    /// <summary>
    /// 本地配置文件的加解密（AES，Base64 文本）
    /// </summary>
    public static class CryptoHelper
    {
        /// <summary>
        /// SHA-256 yields 32 bytes, so AES runs with a 256-bit key; the MD5 digest below gives the
        /// 16 bytes that the AES block size needs for the IV.
        /// </summary>
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("PrinterMessage.LocalConfig.Key"));
        private static readonly byte[] IV = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("PrinterMessage.LocalConfig.IV"));

        public static string Encrypt(string text)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Key, IV))
            {
                // A null text encrypts the same as an empty one.
                byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string text)
        {
            // Blank input returns "" without touching AES; otherwise surrounding whitespace is
            // trimmed, and bad Base64 or data from another key throws to the caller.
            if (string.IsNullOrWhiteSpace(text))
            {
                return "";
            }
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(Key, IV))
            {
                byte[] data = Convert.FromBase64String(text.Trim());
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
