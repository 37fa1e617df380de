/*
 * Request body for user authentication, with a timestamp flag, signature and timestamp,
 * identifiers, validation code, confirmation and organization code, each under its JSON name.
 */
using Newtonsoft.Json;

namespace Solviren.App.Desktop.Services.Models;

public class UserAuthenticateRequestModel
{
    [JsonProperty(PropertyName = "xTsVerify")]
    public bool TimestampVerify { get; set; }

    /// <summary>
    /// AuthCode is sent under the name "uniqueId".
    /// </summary>
    [JsonProperty(PropertyName = "uniqueId")]
    public string AuthCode { get; set; } = string.Empty;
    
    [JsonProperty(PropertyName = "zid")]
    public string ZID { get; set; } = string.Empty;
    
    [JsonProperty(PropertyName = "suid")]
    public string SUID { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "validationCode")]
    public string ValidationCode { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "signature")]
    public string Signature { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "confirm")]
    public string Confirm { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "timestamp")]
    public string TimeStamp { get; set; } = string.Empty;

    /// <summary>
    /// OrgCode starts as an empty string, so Ignore leaves it out only when it is set to null;
    /// otherwise "org" is sent, even if empty.
    /// </summary>
    [JsonProperty(PropertyName = "org", NullValueHandling = NullValueHandling.Ignore)]
    public string OrgCode { get; set; } = string.Empty;

}
