namespace Solviren.App.Desktop.Services.Exceptions
{
    /// <summary>
    /// A reply from the server with a status other than 2xx; the message is the reply's body.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string responseBody) : base(responseBody)
        {
        }
    }
}
