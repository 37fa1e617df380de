/*
 * One System.Threading.Timer drives the idle check. When it fires, the idle time measured through
 * GetLastInputInfo goes to CheckIdleAsync, which either re-arms the same timer for the time still
 * remaining or disposes it and logs out. The logout marks the users as logged out and then
 * publishes UserLogoutEvent and a Login PageReloadEvent. InitializeIdleSession restarts the
 * countdown from the full limit.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Services;

/// <summary>
/// Logs the session out when no keyboard or mouse input has reached Windows for
/// GlobalVariables.DesktopIdleSession seconds, the way the max-session expiry does; never while a
/// Windows Hello prompt is showing. Zero or less tracks nothing.
/// </summary>
public class ApplicationIdleService : IApplicationIdleService
{
    private static readonly TimeSpan RecheckInterval = TimeSpan.FromSeconds(1);

    [StructLayout(LayoutKind.Sequential)]
    private struct LastInputInfo
    {
        public uint cbSize;
        public uint dwTime;
    }

    [DllImport("USER32.DLL")] static extern bool GetLastInputInfo(ref LastInputInfo plii);

    private readonly IUserService _userService;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILogger<ApplicationIdleService> _logger;
    private Timer? _idleTimer;

    public ApplicationIdleService(IUserService userService, IEventAggregator eventAggregator, ILogger<ApplicationIdleService> logger)
    {
        _userService = userService;
        _eventAggregator = eventAggregator;
        _logger = logger;
    }

    public void InitializeIdleSession()
    {
        // Disposes any earlier timer, so repeated calls leave only one countdown running.
        LogoutIdleTimer();
        if (GlobalVariables.DesktopIdleSession <= 0)
        {
            return;
        }
        // Due after the full limit with an infinite period, so the timer fires once and only
        // Change re-arms it. The callback discards the task; CheckIdleAsync catches its own
        // errors.
        _idleTimer = new Timer(_ => _ = CheckIdleAsync(GetIdleTime()), null, TimeSpan.FromSeconds(GlobalVariables.DesktopIdleSession), Timeout.InfiniteTimeSpan);
    }

    public void LogoutIdleTimer()
    {
        _idleTimer?.Dispose();
        _idleTimer = null;
    }

    /// <summary>
    /// Logs out when idleTime has reached the limit; otherwise looks again when it would.
    /// </summary>
    public async Task CheckIdleAsync(TimeSpan idleTime)
    {
        try
        {
            var limit = TimeSpan.FromSeconds(GlobalVariables.DesktopIdleSession);
            if (WindowsHello.IsInProgress || idleTime < limit)
            {
                // Example: with a limit of 300 s and an idle time of 120 s, the next check runs in
                // 180 s. If the limit is reached while a Hello prompt is showing, the check
                // repeats every second.
                _idleTimer?.Change(idleTime < limit ? limit - idleTime : RecheckInterval, Timeout.InfiniteTimeSpan);
                return;
            }
            // The timer is disposed before the awaited logout, so it cannot fire again while the
            // logout is in progress.
            LogoutIdleTimer();
            await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);
            _eventAggregator.GetEvent<UserLogoutEvent>().Publish(false);
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(new PageReloadEventData
            {
                AppPage = AppPage.Login,
                IsVersionPageSkip = true
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error at idle logout");
        }
    }

    private static TimeSpan GetIdleTime()
    {
        var lastInput = new LastInputInfo { cbSize = (uint)Marshal.SizeOf<LastInputInfo>() };
        GetLastInputInfo(ref lastInput);
        // Both counts are milliseconds since boot. The unchecked uint subtraction stays correct
        // across a wrap: a tick count of 5 with the last input at uint.MaxValue − 4 gives 10 ms.
        return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - lastInput.dwTime));
    }
}
