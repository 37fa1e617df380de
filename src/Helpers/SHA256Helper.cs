using System.Security.Cryptography;
using System.Text;

namespace Solviren.App.Desktop.Helpers
{
    /// <summary>
    /// SHA-256 of a text, as lower-case hex. The PIN is stored and used in this form.
    /// </summary>
    public static class SHA256Helper
    {
        public static string ComputeSha256Hash(string rawData)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(rawData)));
        }
    }
}
