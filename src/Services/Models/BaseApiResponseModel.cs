/*
 * Wraps a typed API result with a success flag and an error message, which starts out empty.
 */
namespace Solviren.App.Desktop.Services.Models;

public class BaseApiResponseModel<T>
{
    public BaseApiResponseModel(bool status, T response)
    {
        IsSuccess = status;
        Response = response;
    }

    public bool IsSuccess { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;

    /// <summary>
    /// Whatever the constructor was given, even null when T is a reference type.
    /// </summary>
    public T Response { get; set; }
}
