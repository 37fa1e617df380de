using System.Net;
using System.Text.RegularExpressions;

namespace Solviren.App.Desktop.Helpers
{
    /// <summary>
    /// Readable text for a status code, from its name: NotFound gives "Not Found".
    /// </summary>
    public static class HttpStatusCodeHelper
    {
        public static string GetStatusCodeMessage(HttpStatusCode statusCode)
        {
            return Regex.Replace(statusCode.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
        }
    }
}
