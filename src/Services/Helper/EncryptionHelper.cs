using System.Security.Cryptography;
using System.Text;

namespace Solviren.App.Desktop.Services.Helper
{
    /// <summary>
    /// Encrypts a text with a password: the key is derived with PBKDF2 (SHA-256) and a random salt,
    /// the text sealed with AES-GCM. The result is Base64 of salt, nonce, tag and cipher text. A
    /// wrong password or an altered text fails to decrypt with a CryptographicException.
    /// </summary>
    public static class EncryptionHelper
    {
        private const int SaltSize = 16;
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 100_000;

        public static string Encrypt(string plainText, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            var nonce = RandomNumberGenerator.GetBytes(NonceSize);
            var plain = Encoding.UTF8.GetBytes(plainText);
            var cipher = new byte[plain.Length];
            var tag = new byte[TagSize];

            using (var aes = new AesGcm(DeriveKey(password, salt), TagSize))
            {
                aes.Encrypt(nonce, plain, cipher, tag);
            }

            return Convert.ToBase64String([.. salt, .. nonce, .. tag, .. cipher]);
        }

        public static string Decrypt(string cipherText, string password)
        {
            var data = Convert.FromBase64String(cipherText);
            var salt = data.AsSpan(0, SaltSize);
            var nonce = data.AsSpan(SaltSize, NonceSize);
            var tag = data.AsSpan(SaltSize + NonceSize, TagSize);
            var cipher = data.AsSpan(SaltSize + NonceSize + TagSize);
            var plain = new byte[cipher.Length];

            using (var aes = new AesGcm(DeriveKey(password, salt), TagSize))
            {
                aes.Decrypt(nonce, cipher, tag, plain);
            }

            return Encoding.UTF8.GetString(plain);
        }

        private static byte[] DeriveKey(string password, ReadOnlySpan<byte> salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, Iterations, HashAlgorithmName.SHA256, KeySize);
        }
    }
}
