namespace Solviren.App.Desktop.Services.Interface
{
    public interface IApplicationIdleService
    {
        void InitializeIdleSession();

        void LogoutIdleTimer();
        /// <summary>
        /// Lower-case duplicate; callers get a build warning pointing them to LogoutIdleTimer.
        /// </summary>
        [Obsolete("Use LogoutIdleTimer instead.")]
        void logoutIdleTimer();
    }
}
