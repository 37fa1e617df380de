/*
 * Contract for starting idle-session tracking and for the idle-timer logout step.
 */
namespace Solviren.App.Desktop.Services.Interface
{
    public interface IApplicationIdleService
    {
        void InitializeIdleSession();

        void LogoutIdleTimer();
    }
}
