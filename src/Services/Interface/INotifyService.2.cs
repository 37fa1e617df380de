namespace Solviren.App.Desktop.Services.Interface {
    /// <summary>
    /// Show and remove form a pair for the tray presence.
    /// </summary>
    public interface INotifyService
    {
        /// <summary>
        /// Shows the application in the system tray.
        /// </summary>
        void ShowAppInSystemTray();

        /// <summary>
        /// Removes the application from the system tray.
        /// </summary>
        void RemoveAppInSystemTray();
    }
}
