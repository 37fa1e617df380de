/*
 * Deserialization target for the authentication response: numeric error and result codes, action,
 * source, code, organization data and session lifetime.
 */
using Newtonsoft.Json;
using Solviren.App.Desktop.Pages.Authentication.Dto;
using System;
using System.Collections.Generic;

namespace Solviren.App.Desktop.Services.Models;

public class UserAuthenticateResponseModel
{
    [JsonProperty(PropertyName = "errorcode")]
    public int ErrorCode { get; set; }

    [JsonProperty(PropertyName = "resultcode")]
    public int ResultCode { get; set; }

    [JsonProperty(PropertyName = "action")]
    public string Action { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "source")]
    public string Source { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "code")]
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// No attribute, so it binds to a JSON field named "ErrorMessage" if the server sends one.
    /// </summary>
    public string ErrorMessage { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "org", NullValueHandling = NullValueHandling.Ignore)]
    public string OrgCode { get; set; } = string.Empty;

    /// <summary>
    /// On deserialization, Ignore skips a null "orgCodes", so the empty list from the initializer
    /// stays.
    /// </summary>
    [JsonProperty(PropertyName = "orgCodes", NullValueHandling = NullValueHandling.Ignore)]
    public List<OrgNameSuggestionsDto> OrgCodes { get; set; } = new();

    /// <summary>
    /// The "ttl" value is kept as a string, so any numeric parsing is left to the caller.
    /// </summary>
    [JsonProperty(PropertyName = "ttl", NullValueHandling = NullValueHandling.Ignore)]
    public string SessionTime { get; set; } = string.Empty;
}
