/*
 * Registration response carrying error and result codes, OTP data, identifiers, organization
 * details, a status message and a list of users to delete. UserRegistrationRequest holds the
 * registration inputs and has no JSON attributes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Solviren.App.Desktop.Services.Models;


public class UserRegistrationResponseModel
{
    [JsonProperty(PropertyName = "errorCode")]
    public int ErrorCode { get; set; }

    [JsonProperty(PropertyName = "resultCode")]
    public int ResultCode { get; set; }

    /// <summary>
    /// Lower-case property name bound to "otpExp"; a missing value reads as 0.
    /// </summary>
    [JsonProperty(PropertyName = "otpExp")]
    public int otpExp { get; set; }

    /// <summary>
    /// Typed as int, so an OTP that is not a whole number in JSON fails to deserialize.
    /// </summary>
    [JsonProperty(PropertyName = "otp")]
    public int Otp { get; set; }

    [JsonProperty(PropertyName = "suid")]
    public string SUID { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "orgCode")]
    public string OrgCode { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "orgName")]
    public string OrgName { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "timestamp")]
    public string TimeStamp { get; set; } = string.Empty;

    /// <summary>
    /// No attribute, so it binds by name to "primaryEmail".
    /// </summary>
    public string primaryEmail { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "primaryAttr")]
    public string UserName { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "message")]
    public string Message { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "status")]
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Uses the same item type as NonExistingUsersInfo.UserToDelete, but reads it from a top-level
    /// "userToDelete" field.
    /// </summary>
    [JsonProperty(PropertyName = "userToDelete")]
    public List<UserExistanceRequestModel> ExistUsers { get; set; } = new List<UserExistanceRequestModel>();

}
/// <summary>
/// With no attributes, its properties serialize under their C# names.
/// </summary>
public class UserRegistrationRequest
    {
    public string UserName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string ActivationCode { get; set; } = string.Empty;
    public string PublickeyWinhello { get; set; } = string.Empty;
}
