/*
 * Contract for showing and removing the application's system tray presence.
 */
namespace Solviren.App.Desktop.Services.Interface
{
    public interface INotifyService
    {
        void ShowAppInSystemTray();
        void RemoveAppInSystemTray();
    }
}
