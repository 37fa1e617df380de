/*
 * Request body that names which configuration to fetch through its serialized requestType field.
 */
using Newtonsoft.Json;

namespace Solviren.App.Desktop.Services.Models;

public class ConfigRequestModel
{
    [JsonProperty(PropertyName = "requestType")]
    public string RequestType { get; set; } = string.Empty;
}
