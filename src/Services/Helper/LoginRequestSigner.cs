using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Solviren.App.Desktop.Services.Helper
{
    /// <summary>
    /// Signs sign-in requests. The signed text is the normalized organization, the timestamp and
    /// the exact request body, joined by "\n" ("{org}\n{timestamp}\n{body}"; without the
    /// organization for SignDirect: "{timestamp}\n{body}"), as UTF-8. The signature is RSA-SHA256
    /// with PKCS#1 v1.5 padding, in Base64. The server checks it with the public key of the body's
    /// zid.
    /// </summary>
    public static class LoginRequestSigner
    {
        /// <summary>
        /// The organization code without surrounding white space; null gives "". Applying it
        /// twice gives the same value.
        /// </summary>
        public static string NormalizeOrganization(string organization)
        {
            return (organization ?? string.Empty).Trim();
        }

        /// <summary>
        /// Unix time in seconds (UTC), as decimal text.
        /// </summary>
        public static string CreateTimestamp(DateTimeOffset utcNow)
        {
            return utcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
        }

        public static string Sign(string normalizedOrg, string timestamp, string serializedBody, string privateKey)
        {
            return SignText($"{normalizedOrg}\n{timestamp}\n{serializedBody}", privateKey);
        }

        public static string SignDirect(string timestamp, string serializedBody, string privateKey)
        {
            return SignText($"{timestamp}\n{serializedBody}", privateKey);
        }

        private static string SignText(string text, string privateKey)
        {
            using var rsa = RSAKeyHelper.ImportPrivateKey(privateKey);
            var signature = rsa.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(signature);
        }
    }
}
