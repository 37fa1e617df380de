/*
 * Describes a user as known at initial registration: organization and personal emails, username,
 * first and last names, LDAP and Windows identities, and desktop activation details. All values
 * are strings, including the creation time and the enabled flag, so their format is whatever the
 * server sends.
 */
using Newtonsoft.Json;

namespace Solviren.App.Desktop.Services.Models;

public class UserInitialRegistrationModel
{
    [JsonProperty(PropertyName = "orgEmail")]
    public string OrgEmail { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "activationCode")]
    public string ActivationCode { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "email")]
    public string Email { get; set; } = string.Empty;

    /// <summary>
    /// Mapped to "username", while other models use "primaryAttr" for the same kind of value.
    /// </summary>
    [JsonProperty(PropertyName = "username")]
    public string UserName { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "firstname")]
    public string FirstName { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "lastname")]
    public string LastName { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "ldapId")]
    public string LdapId { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "windowsId")]
    public string WindowsId { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "desktopActivationCode")]
    public string DesktopActivationCode { get; set; } = string.Empty;

    /// <summary>
    /// A creation time kept as a string, not a DateTime.
    /// </summary>
    [JsonProperty(PropertyName = "desktopActivationCodeCreated")]
    public string DesktopActivationCodeCreated { get; set; } = string.Empty;

    /// <summary>
    /// A string, not a bool, even though it is named as an on/off flag.
    /// </summary>
    [JsonProperty(PropertyName = "desktopAppEnabled")]
    public string EnableDesktopApp { get; set; } = string.Empty;
}
