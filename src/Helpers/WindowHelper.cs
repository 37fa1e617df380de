/*
 * Brings another running process with this one's name to the front through Win32 calls, restoring
 * its main window first if it is minimized.
 */
using System.Runtime.InteropServices;

namespace Solviren.App.Desktop.Helpers;

internal static class WindowHelper
{
    /// <summary>
    /// Win32 show command that restores a minimized window to its earlier size and position.
    /// </summary>
    const int SW_RESTORE = 9;
    [DllImport("USER32.DLL")] static extern bool ShowWindowAsync(nint hWnd, int nCmdShow);
    [DllImport("USER32.DLL")] static extern bool SetForegroundWindow(nint hWnd);
    [DllImport("USER32.DLL")] static extern bool IsIconic(nint hWnd);
    public static void ActivateRunningInstance()
    {
        var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
        foreach (var process in System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName))
        {
            if (process.Id == currentProcess.Id)
                continue;

            var windowHandle = process.MainWindowHandle;

            // The first other instance without a main window ends the search, so later instances
            // are never tried.
            if (windowHandle == nint.Zero)
                return;

            if (IsIconic(windowHandle))
                ShowWindowAsync(windowHandle, SW_RESTORE);
            SetForegroundWindow(windowHandle);
            break;
        }
    }
}
