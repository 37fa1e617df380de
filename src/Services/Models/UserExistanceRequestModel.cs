/*
 * Identifies a user by zid, suid, organization code and primary attribute, and wraps the server's
 * list of users who no longer exist.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Solviren.App.Desktop.Services.Models;

public class UserExistanceRequestModel
{
    [JsonProperty(PropertyName = "zid")]
    public string ZID { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "suid")]
    public string SUID { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "orgCode")]
    public string OrgCode { get; set; } = string.Empty;

    /// <summary>
    /// The username is sent as "primaryAttr".
    /// </summary>
    [JsonProperty(PropertyName = "primaryAttr")]
    public string UserName { get; set; } = string.Empty;
}

public class UserExistResponseModel
{
    /// <summary>
    /// Null when the response has no "nonExistingUsers" object.
    /// </summary>
    [JsonProperty(PropertyName = "nonExistingUsers")]
    public NonExistingUsersInfo? NonExistingUsers { get; set; }
}

public class NonExistingUsersInfo
{
    /// <summary>
    /// Reuses the request model as the item shape; it stays empty when the field is missing.
    /// </summary>
    [JsonProperty(PropertyName = "userToDelete")]
    public List<UserExistanceRequestModel> UserToDelete { get; set; } = new();
}
