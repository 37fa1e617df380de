using System.Security.Cryptography;

namespace Solviren.App.Desktop.Services.Helper
{
    /// <summary>
    /// RSA keys as text: the private key in PKCS#1 ("RSA PRIVATE KEY"), the public key as
    /// SubjectPublicKeyInfo ("PUBLIC KEY"), both PEM when the headers and line breaks are asked for.
    /// </summary>
    public static class RSAKeyHelper
    {
        public static string ExportPrivateKey(RSACryptoServiceProvider csp, bool withHeaders, bool withLineBreaks)
        {
            return ToText(csp.ExportRSAPrivateKey(), "RSA PRIVATE KEY", withHeaders, withLineBreaks);
        }

        public static string ExportPublicKey(RSACryptoServiceProvider csp, bool withHeaders, bool withLineBreaks)
        {
            return ToText(csp.ExportSubjectPublicKeyInfo(), "PUBLIC KEY", withHeaders, withLineBreaks);
        }

        /// <summary>
        /// Takes the private key as ExportPrivateKey writes it, with or without headers.
        /// </summary>
        public static RSA ImportPrivateKey(string privateKey)
        {
            var rsa = RSA.Create();
            if (privateKey.Contains("-----BEGIN", StringComparison.Ordinal))
            {
                rsa.ImportFromPem(privateKey);
            }
            else
            {
                rsa.ImportRSAPrivateKey(Convert.FromBase64String(privateKey), out _);
            }
            return rsa;
        }

        private static string ToText(byte[] der, string label, bool withHeaders, bool withLineBreaks)
        {
            var base64 = Convert.ToBase64String(der);
            if (withLineBreaks)
            {
                base64 = string.Join("\n", base64.Chunk(64).Select(line => new string(line)));
            }
            return withHeaders ? $"-----BEGIN {label}-----\n{base64}\n-----END {label}-----" : base64;
        }
    }
}
