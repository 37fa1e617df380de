/*
 * Explicitly numbered Action and Status codes taken by IAuditLogService.AddAuditLog.
 */
namespace Solviren.App.Desktop.Services.Enums
{
    public enum Action
    {
        Login = 1,
        UserRegistration = 2,
        Logout = 3,
    }

    public enum Status
    {
        Success = 1,
        Failed = 2
    }
}
