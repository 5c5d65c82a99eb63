using System;
using System.Security.Cryptography;
using System.Text;

namespace ServerMonitoring.Common
{
    /// <summary>
    /// Protects settings with a key: Encrypt(text, key) encrypts to a Base64 string (AES-GCM under
    /// the SHA-256 of the key, nonce and tag kept with the data), Decrypt(text, key) decrypts it and
    /// throws CryptographicException for another key.
    /// </summary>
    internal static class StringCipher
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;

        internal static string Encrypt(string text, string key)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            byte[] data = new byte[NonceSize + TagSize + plain.Length];
            RandomNumberGenerator.Fill(data.AsSpan(0, NonceSize));
            using (var aes = new AesGcm(SHA256.HashData(Encoding.UTF8.GetBytes(key)), TagSize))
            {
                aes.Encrypt(data.AsSpan(0, NonceSize), plain, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
            }

            return Convert.ToBase64String(data);
        }

        internal static string Decrypt(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            byte[] plain = new byte[data.Length - NonceSize - TagSize];
            using (var aes = new AesGcm(SHA256.HashData(Encoding.UTF8.GetBytes(key)), TagSize))
            {
                aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
            }

            return Encoding.UTF8.GetString(plain);
        }
    }
}
