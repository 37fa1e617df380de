namespace Solviren.App.Desktop.Core;

/// <summary>
/// Payload of PageReloadEvent: the page asked for and the values NavigatePage copies onto it and
/// onto the header.
/// </summary>
public class PageReloadEventData
{
    public AppPage AppPage { get; set; }
    public bool IsVersionPageSkip { get; set; }
    public int UserId { get; set; }
    public bool IsLoggedIn { get; set; }
    public bool IsAppLatestVersion { get; set; }
    public string? AuthenticationCode { get; set; }
    public string? UserProfile { get; set; }
    public string? OrgEmailTooltip { get; set; }
    public bool DoMinimizeApp { get; set; }
    public string? Email { get; set; }
    public string? EmailReg { get; set; }
    public string? ActiveCode { get; set; }
    public bool IsSubPage { get; set; }
}
