/*
 * Request body for deleting a desktop device; only zid, suid, action and requestZid are
 * serialized.
 */
using Newtonsoft.Json;

namespace Solviren.App.Desktop.Services.Models;

public class DeviceDeleteDesktopModel
{
    /// <summary>
    /// JsonIgnore keeps this flag, Signature and TimeStamp out of the JSON body, so they must reach
    /// the server by some other route.
    /// </summary>
    [JsonIgnore]
    public bool TimestampVerify { get; set; }

    [JsonProperty(PropertyName = "zid")]
    public string ZID { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "suid")]
    public string SUID { get; set; } = string.Empty;

    [JsonIgnore]
    public string Signature { get; set; } = string.Empty;

    [JsonIgnore]
    public string TimeStamp { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "action")]
    public string action { get; set; } = string.Empty;


    [JsonProperty(PropertyName = "requestZid")]
    public string RequestZid { get; set; } = string.Empty;

}
