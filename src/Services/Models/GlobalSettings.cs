/*
 * Stores shared session, lockout and UI state for the desktop app behind IGlobalSettings. Only the
 * idle, inactivity, max-session and minimize values are written with Interlocked; the rest are
 * plain auto-properties with no synchronization.
 */
using System.Threading;

namespace Solviren.App.Desktop.Services.Models;

public class GlobalSettings : IGlobalSettings
{
    #region - Properties -

    private int _desktopUserInActivityThreshold;
    public int DesktopUserInActivityThreshold
    {
        get => _desktopUserInActivityThreshold;
        // Interlocked.Exchange makes the write atomic and fenced, and the returned old value is
        // discarded.
        set => Interlocked.Exchange(ref _desktopUserInActivityThreshold, value);
    }

    private int _desktopMaxSession;
    public int DesktopMaxSession
    {
        get => _desktopMaxSession;
        set => Interlocked.Exchange(ref _desktopMaxSession, value);
    }

    /// <summary>
    /// A bool can't be passed to Interlocked, so the flag is kept as an int where 1 means true and
    /// 0 means false.
    /// </summary>
    private int _isMinimize;
    public bool IsMinimize
    {
        // CompareExchange with 0 and 0 leaves the value unchanged (it only swaps 0 for 0), but it
        // gives a fenced read of the current flag.
        get => Interlocked.CompareExchange(ref _isMinimize, 0, 0) == 1;
        set => Interlocked.Exchange(ref _isMinimize, value ? 1 : 0);
    }

    private int _desktopIdleSession;
    public int DesktopIdleSession
    {
        get => _desktopIdleSession;
        set => Interlocked.Exchange(ref _desktopIdleSession, value);
    }

    public string? OrgCodeTwoFact { get; set; }

    public int UserLoginFailed { get; set; }

    public int UserLockoutMinutes { get; set; }

    public int LockoutAfterSoftLock { get; set; }

    public bool DesktopAppScreenShareDisabled { get; set; }

    public string? UrlParameterAuthCode { get; set; }

    public bool FlagForListening { get; set; }

    public string? SelectedUserDisplayText { get; set; }

    public bool IsListening { get; set; }

    public string? TwofactorSession { get; set; }

    public bool? PreviousNetworkState { get; set; }

    public string? PreviousErrorMessage { get; set; }

    public string? HelpDocumentationUrl { get; set; }
    #endregion
}
