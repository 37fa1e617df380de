/*
 * Carries what a user enters to sign in: username, password and an authentication code.
 */
namespace Solviren.App.Desktop.Services.Models;

public class AuthLoginModel
{
    public string UserName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string AuthCode { get; set; } = string.Empty;
}
