/*
 * Holds the desktop configuration returned by the server, as JSON-named timing, session, lockout,
 * screen-share and help settings. The name mappings here must match the server's field names
 * exactly, or the values stay at their defaults.
 */
using Newtonsoft.Json;

namespace Solviren.App.Desktop.Services.Models;

public class ConfigValuesModel
{
    /// <summary>
    /// Has no JsonProperty attribute, so Newtonsoft matches it by the property name, and it stays
    /// null if that field is missing.
    /// </summary>
    public DesktopConfigInfo DesktopConfig { get; set; }
}

public class DesktopConfigInfo
{
    [JsonProperty(PropertyName = "desktopUserInActivityThreshold")]
    public int DesktopUserInActivityThreshold { get; set; }
    [JsonProperty(PropertyName = "desktopMaxSession")]
    public int DesktopMaxSession { get; set; }
    [JsonProperty(PropertyName = "desktopIdleSession")]
    public int DesktopIdleSession { get; set; }
    [JsonProperty(PropertyName = "desktopForceLogout")]
    public int DesktopForceLogout { get; set; }
    [JsonProperty(PropertyName = "maxLoginAttempts")]
    public int MaxLoginAttempts { get; set; }
    [JsonProperty(PropertyName = "lockoutDurationMinutes")]
    public int LockoutDurationMinutes { get; set; }
    [JsonProperty(PropertyName = "maxRemoveAccountLoginAttempts")]
    public int MaxRemoveAccountLoginAttempts { get; set; }
    [JsonProperty(PropertyName = "desktopAppScreenShareDisabled")]
    public bool DesktopAppScreenShareDisabled { get; set; }
    [JsonProperty(PropertyName = "helpDocumentationUrl")]
    public string HelpDocumentationUrl { get; set; } = string.Empty;
}
