/*
 * Keeps at most one tray icon. Showing it while it exists does nothing, and removing it disposes
 * the icon and clears the field, so the next show builds a new one. A double click on the icon
 * shows, restores and activates the main window, if there is one.
 */
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Interface;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace Solviren.App.Desktop.Services;

/// <summary>
/// The app's icon in the system tray; a double click brings the main window back.
/// </summary>
public class NotifyService : INotifyService
{
    private NotifyIcon? _notifyIcon;

    public void ShowAppInSystemTray()
    {
        if (_notifyIcon != null)
        {
            return;
        }
        _notifyIcon = new NotifyIcon
        {
            Icon = SystemIcons.Application,
            Text = ResourceFile.Label_Solviren,
            Visible = true
        };
        _notifyIcon.DoubleClick += (sender, e) =>
        {
            if (Application.Current.MainWindow is not { } window)
            {
                return;
            }
            window.Show();
            // Setting Normal after Show brings the window back from a minimized or maximized
            // state.
            window.WindowState = WindowState.Normal;
            window.Activate();
        };
    }

    public void RemoveAppInSystemTray()
    {
        _notifyIcon?.Dispose();
        _notifyIcon = null;
    }
}
