/*
 * Passkey contract: authentication takes an email, registration takes a UserEntity, and both yield
 * a PasskeyResult.
 */
using Solviren.App.Desktop.Data.Entity;

namespace Solviren.App.Desktop.Services.Interface
{
    public interface IPasskeyAuthenticator
    {
        Task<PasskeyResult> AuthenticateAsync(string email);
        Task<PasskeyResult> RegisterAsync(UserEntity user);
    }
}
