/*
 * Defines the generic JSON envelope for API responses: a success flag, a typed data payload, an
 * error block and request metadata. It also defines request bodies for verifying login codes,
 * confirming a login and verifying validation codes. Names are bound through JsonProperty
 * attributes, so the C# names can differ from the wire names.
 */
using Newtonsoft.Json;

namespace Solviren.App.Desktop.Services.Models;

/// <summary>
/// Check Success together with Data, since Data is nullable and can be absent even when the call
/// worked.
/// </summary>
public sealed class HttpEnvelope<T>
{
    [JsonProperty("success")]
    public bool Success { get; set; }

    /// <summary>
    /// Default is null for reference types when "data" is missing or null.
    /// </summary>
    [JsonProperty("data")]
    public T? Data { get; set; }

    [JsonProperty("error")]
    public HttpEnvelopeError? Error { get; set; }

    [JsonProperty("meta")]
    public HttpEnvelopeMeta? Meta { get; set; }
}

/// <summary>
/// The error block of a failed call: a code, a message and untyped details.
/// </summary>
public sealed class HttpEnvelopeError
{
    [JsonProperty("code")]
    public string Code { get; set; } = string.Empty;

    [JsonProperty("message")]
    public string Message { get; set; } = string.Empty;

    [JsonProperty("details")]
    public object? Details { get; set; }
}

/// <summary>
/// Per-request metadata: an ID, a timestamp and a schema version.
/// </summary>
public class HttpEnvelopeMeta
{
    [JsonProperty("requestId")]
    public string RequestId { get; set; } = string.Empty;

    [JsonProperty("timestamp")]
    public DateTime Timestamp { get; set; }

    [JsonProperty("schemaVersion")]
    public string SchemaVersion { get; set; } = string.Empty;
}

// Request bodies
public sealed class VerifyLoginCodeRequest
{
    [JsonProperty("zid")]
    public string Zid { get; set; } = string.Empty;

    /// <summary>
    /// With NullValueHandling.Ignore a null Suid is left out of the JSON, while an empty string is
    /// still sent.
    /// </summary>
    [JsonProperty("suid", NullValueHandling = NullValueHandling.Ignore)]
    public string? Suid { get; set; }

    [JsonProperty("code")]
    public string Code { get; set; } = string.Empty;
}

/// <summary>
/// Body for confirming a login; Organization is sent as "org".
/// </summary>
public sealed class ConfirmQidLoginRequest
{
    [JsonProperty("uniqueId")]
    public string UniqueId { get; set; } = string.Empty;

    [JsonProperty("zid")]
    public string Zid { get; set; } = string.Empty;

    [JsonProperty("suid")]
    public string Suid { get; set; } = string.Empty;

    [JsonProperty("confirm")]
    public string Confirm { get; set; } = string.Empty;

    [JsonProperty("org")]
    public string Organization { get; set; } = string.Empty;
}

/// <summary>
/// Body for submitting a validation code, keyed by unique ID, zid, suid and org.
/// </summary>
public sealed class VerifyValidationCodeRequest
{
    [JsonProperty("uniqueId")]
    public string UniqueId { get; set; } = string.Empty;

    [JsonProperty("zid")]
    public string Zid { get; set; } = string.Empty;

    [JsonProperty("suid")]
    public string Suid { get; set; } = string.Empty;

    [JsonProperty("validationCode")]
    public string ValidationCode { get; set; } = string.Empty;

    [JsonProperty("org")]
    public string Organization { get; set; } = string.Empty;
}
