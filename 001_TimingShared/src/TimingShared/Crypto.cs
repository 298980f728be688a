using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TimingShared
{
    /// <summary>
    /// AES for the discovery messages. The key comes from the shared secret alone and the IV
    /// travels in front of the ciphertext, so any of the programs can read what another wrote.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// The secret all three programs use for discovery.
        /// </summary>
        public const string kSharedKey = "CRYPTO_PASSPHRASE_PLACEHOLDER";

        private static readonly byte[] kSalt = Encoding.ASCII.GetBytes("TimingDiscovery");

        private static Aes Create(string sharedSecret)
        {
            Aes aes = Aes.Create();
            aes.Key = new Rfc2898DeriveBytes(sharedSecret, kSalt, 1000).GetBytes(aes.KeySize / 8);
            return aes;
        }

        /// <summary>
        /// Returns Base64 text.
        /// </summary>
        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            using (Aes aes = Create(sharedSecret))
            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Returns "" for text that was not encrypted with this secret.
        /// </summary>
        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            try
            {
                byte[] data = Convert.FromBase64String(cipherText);
                using (Aes aes = Create(sharedSecret))
                {
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Array.Copy(data, iv, iv.Length);
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch
            {
                return "";
            }
        }
    }
}
