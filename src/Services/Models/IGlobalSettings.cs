/*
 * Declares read-write properties for settings and runtime state: session, idle and inactivity
 * thresholds, login failure and lockout values, minimize and screen-share flags, listening flags,
 * two-factor and auth-code strings, and the last network state and error message.
 */
namespace Solviren.App.Desktop.Services.Models
{
    public interface IGlobalSettings
    {
        public int DesktopUserInActivityThreshold { get; set; }
        public int DesktopMaxSession { get; set; }
        public bool IsMinimize { get; set; }
        public int DesktopIdleSession { get; set; }
        public string OrgCodeTwoFact { get; set; }
        public int UserLoginFailed { get; set; }
        public int UserLockoutMinutes { get; set; }

        public int LockoutAfterSoftLock { get; set; }
        public bool DesktopAppScreenShareDisabled { get; set; }
        public string UrlParameterAuthCode { get; set; }
        public bool FlagForListening {  get; set; }
        public string SelectedUserDisplayText { get; set; }
        public bool IsListening { get; set; }
        public string TwofactorSession {  get; set; }
        /// <summary>
        /// Nullable, so an unset state stays distinct from true and false.
        /// </summary>
        public bool? PreviousNetworkState { get; set; }
        public string PreviousErrorMessage { get; set; }
        public string HelpDocumentationUrl { get; set; }
    }
}
