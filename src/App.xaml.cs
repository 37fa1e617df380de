/*
 * Makes the app single-instance with a named mutex that this process owns and keeps for its
 * lifetime. A later start passes its first argument to PipeClient, activates the running window
 * and shuts down. The first start builds the container with NLog logging at Trace level and fills
 * GlobalVariables with the settings and any argument as UrlParameterAuthCode. It then awaits
 * MainViewModel.InitializeAsync before it creates the main window. OnExit works in the reverse
 * order: it stops listening, removes the tray icon, and then disposes the container and the mutex.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.ViewModels;
using Solviren.App.Desktop.Windows;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Solviren.App.Desktop
{
    /// <summary>
    /// The start. A second start hands its argument (a sign-in code or link) to the first over the
    /// named pipe, brings the first to the front and ends. The first builds the container, shows the
    /// splash, loads the first page and then shows the main window and the tray icon.
    /// </summary>
    public partial class App : Application
    {
        private const string InstanceMutexName = "Solviren.App.Desktop.SingleInstance";

        [DllImport("USER32.DLL")] static extern bool SetWindowDisplayAffinity(nint hWnd, DisplayAffinity dwAffinity);

        private Mutex? _instanceMutex;
        private ServiceProvider? _serviceProvider;

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // isFirstInstance is true only when this call created the mutex. The field keeps the
            // mutex alive, so the name stays held until OnExit disposes it.
            _instanceMutex = new Mutex(true, InstanceMutexName, out bool isFirstInstance);
            if (!isFirstInstance)
            {
                if (e.Args.Length > 0)
                {
                    // ConfigureAwait(true) resumes on the UI thread, so activation and Shutdown
                    // run there after the message has been sent.
                    await new PipeClient().SendMessage(e.Args[0]).ConfigureAwait(true);
                }
                WindowHelper.ActivateRunningInstance();
                Shutdown();
                return;
            }

            var splash = new SplashWindow();
            splash.Show();

            _serviceProvider = new ServiceCollection()
                .AddLogging(builder =>
                {
                    builder.SetMinimumLevel(LogLevel.Trace);
                    builder.AddNLog("nlog.config");
                })
                .DIContainer()
                .BuildServiceProvider();

            // These values are published before the main view model is resolved and initialized,
            // so its start-up already sees the settings and any auth code.
            GlobalVariables.Settings = _serviceProvider.GetRequiredService<IGlobalSettings>();
            GlobalVariables.IsListening = true;
            if (e.Args.Length > 0)
            {
                GlobalVariables.UrlParameterAuthCode = e.Args[0];
            }

            var mainViewModel = _serviceProvider.GetRequiredService<MainViewModel>();
            await mainViewModel.InitializeAsync().ConfigureAwait(true);

            var mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
            mainWindow.DataContext = mainViewModel;
            // This flag is read only after InitializeAsync has finished, so a value loaded during
            // that start-up takes effect.
            if (GlobalVariables.DesktopAppScreenShareDisabled)
            {
                // EnsureHandle creates the HWND before Show, so the window is excluded from
                // capture before it first appears.
                SetWindowDisplayAffinity(new WindowInteropHelper(mainWindow).EnsureHandle(), DisplayAffinity.ExcludeFromCapture);
            }
            MainWindow = mainWindow;
            mainWindow.Show();
            _serviceProvider.GetRequiredService<INotifyService>().ShowAppInSystemTray();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            GlobalVariables.IsListening = false;
            // A second instance shuts down before the container exists and still runs OnExit. For
            // that reason each step tolerates a null _serviceProvider and a missing service.
            _serviceProvider?.GetService<INotifyService>()?.RemoveAppInSystemTray();
            _serviceProvider?.Dispose();
            _instanceMutex?.Dispose();
            base.OnExit(e);
        }
    }
}
