/*
 * Declares two parameterless idle-session operations for initializing and for logging out.
 */
namespace Solviren.App.Desktop.Services.Interface {
    public interface IApplicationIdleService {
        void InitializeIdleSession();
        void LogoutIdleTimer();
    }
}
