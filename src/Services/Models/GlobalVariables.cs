/*
 * Static facade that passes each setting through to the shared IGlobalSettings instance in
 * Settings. Every accessor reads Settings afresh, so replacing that instance redirects all later
 * reads and writes. Until Settings is assigned, reads return 0 for ints, false for bools and null
 * for strings, and writes are silently dropped.
 */
namespace Solviren.App.Desktop.Services.Models;

public static class GlobalVariables
{
    /// <summary>
    /// Must be assigned before any other member, or nothing set here is kept.
    /// </summary>
    public static IGlobalSettings? Settings { get; set; }

    public static int DesktopUserInActivityThreshold
    {
        get { return Settings?.DesktopUserInActivityThreshold ?? 0; }
        // With Settings null, this setter, like every other here, does nothing and raises no
        // error.
        set { if (Settings != null) Settings.DesktopUserInActivityThreshold = value; }
    }

    public static int DesktopMaxSession
    {
        get { return Settings?.DesktopMaxSession ?? 0; }
        set { if (Settings != null) Settings.DesktopMaxSession = value; }
    }

    public static bool IsMinimize
    {
        get { return Settings?.IsMinimize ?? false; }
        set { if (Settings != null) Settings.IsMinimize = value; }
    }

    public static int DesktopIdleSession
    {
        get { return Settings?.DesktopIdleSession ?? 0; }
        set { if (Settings != null) Settings.DesktopIdleSession = value; }
    }

    public static string? OrgCodeTwoFact
    {
        get { return Settings?.OrgCodeTwoFact; }
        set { if (Settings != null) Settings.OrgCodeTwoFact = value; }
    }

    public static int UserLoginFailed
    {
        get { return Settings?.UserLoginFailed ?? 0; }
        // Code such as UserLoginFailed++ does a separate read and write through this property, so
        // two threads can lose an increment.
        set { if (Settings != null) Settings.UserLoginFailed = value; }
    }

    public static int UserLockoutMinutes
    {
        get { return Settings?.UserLockoutMinutes ?? 0; }
        set { if (Settings != null) Settings.UserLockoutMinutes = value; }
    }

    public static int LockoutAfterSoftLock
    {
        get { return Settings?.LockoutAfterSoftLock ?? 0; }
        set { if (Settings != null) Settings.LockoutAfterSoftLock = value; }
    }

    public static bool DesktopAppScreenShareDisabled
    {
        get { return Settings?.DesktopAppScreenShareDisabled ?? false; }
        set { if (Settings != null) Settings.DesktopAppScreenShareDisabled = value; }
    }

    public static string? UrlParameterAuthCode
    {
        get { return Settings?.UrlParameterAuthCode; }
        set { if (Settings != null) Settings.UrlParameterAuthCode = value; }
    }

    public static bool FlagForListening
    {
        get { return Settings?.FlagForListening ?? false; }
        set { if (Settings != null) Settings.FlagForListening = value; }
    }

    public static string? SelectedUserDisplayText
    {
        get { return Settings?.SelectedUserDisplayText; }
        set { if (Settings != null) Settings.SelectedUserDisplayText = value; }
    }
    public static bool IsListening
    {
        get { return Settings?.IsListening ?? false; }
        set { if (Settings != null) Settings.IsListening = value; }
    }

    public static string? TwofactorSession
    {
        get { return Settings?.TwofactorSession; }
        set { if (Settings != null) Settings.TwofactorSession = value; }
    }

    /// <summary>
    /// Nullable pass-through: null means either that no state has been recorded or that Settings
    /// itself is null.
    /// </summary>
    public static bool? PreviousNetworkState
    {
        get { return Settings?.PreviousNetworkState; }
        set { if (Settings != null) Settings.PreviousNetworkState = value; }
    }

    public static string? PreviousErrorMessage
    {
        get { return Settings?.PreviousErrorMessage; }
        set { if (Settings != null) Settings.PreviousErrorMessage = value; }
    }

    public static string? HelpDocumentationUrl
    {
        get { return Settings?.HelpDocumentationUrl; }
        set { if (Settings != null) Settings.HelpDocumentationUrl = value; }
    }
}
