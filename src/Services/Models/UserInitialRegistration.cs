/*
 * Initial registration payload holding the organization email, activation code, timestamp and a
 * type tag.
 */
using Newtonsoft.Json;

namespace Solviren.App.Desktop.Services.Models;

public class UserInitialRegistration
{
    [JsonProperty(PropertyName = "orgEmail")]
    public string OrgEmail { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "activationCode")]
    public string ActivationCode { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "timestamp")]
    public string TimeStamp { get; set; } = string.Empty;

    /// <summary>
    /// Has no JsonProperty attribute and goes out under the name "type".
    /// </summary>
    public string type { get; set; } = string.Empty;
}
