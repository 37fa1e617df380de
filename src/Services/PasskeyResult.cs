/*
 * Built only through Fail and Ok, since the constructor is private. A failure carries at most an
 * ErrorMessage and a success at most a Message, so the other text is always null.
 */
namespace Solviren.App.Desktop.Services;

/// <summary>
/// Outcome of a Windows Hello sign-in or registration.
/// </summary>
public class PasskeyResult
{
    private PasskeyResult(bool success, string? errorMessage, string? message)
    {
        Success = success;
        ErrorMessage = errorMessage;
        Message = message;
    }

    public bool Success { get; }

    public string? ErrorMessage { get; }

    public string? Message { get; }

    public static PasskeyResult Fail(string? errorMessage = null) => new(false, errorMessage, null);

    public static PasskeyResult Ok(string? message = null) => new(true, null, message);
}
