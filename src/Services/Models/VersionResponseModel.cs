/*
 * Holds the minimum and latest app versions read from the server.
 */
using Newtonsoft.Json;

namespace Solviren.App.Desktop.Services.Models;

public class VersionResponseModel
{
    /// <summary>
    /// Binds by name to "Version"; it is null if that field is absent.
    /// </summary>
    public VersionInfo? Version { get; set; }
}

public class VersionInfo
{
    [JsonProperty(PropertyName = "min")]
    public string Min { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "latest")]
    public string Latest { get; set; } = string.Empty;
}
