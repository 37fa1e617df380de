namespace Solviren.App.Desktop.Services.Exceptions
{
    /// <summary>
    /// An error whose message is shown to the user as it is.
    /// </summary>
    public class UserException : Exception
    {
        public UserException(string message) : base(message)
        {
        }
    }
}
