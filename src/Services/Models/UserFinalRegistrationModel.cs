/*
 * Final registration payload: a Guid identity, organization email, activation code, public key,
 * timestamp and organization code.
 */
using Newtonsoft.Json;
using System;

namespace Solviren.App.Desktop.Services.Models;

public class UserFinalRegistrationModel
{
    /// <summary>
    /// Typed as a Guid, so the JSON value must parse as one or deserialization fails.
    /// </summary>
    [JsonProperty(PropertyName = "zid")]
    public Guid ZID { get; set; }

    [JsonProperty(PropertyName = "orgEmail")]
    public string OrgEmail { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "activationCode")]
    public string ActivationCode { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "publicKey")]
    public string PublicKey { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "timestamp")]
    public string TimeStamp { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "orgCode")]
    public string OrgCode { get; set; } = string.Empty;


    /// <summary>
    /// No attribute, so it is serialized under its own name, "type".
    /// </summary>
    public string type { get; set; } = string.Empty;
}
