/*
 * Sends JSON requests over an injected HttpClient and turns the replies into typed objects. Every
 * request goes through AddDefaultHeaders, which adds app, version and OS headers and a timestamp
 * unless one is already set. The typed methods read the body as a string, throw ApiException
 * carrying that body on a non-success status, and otherwise deserialize it with Newtonsoft.Json.
 * The signed variants serialize the body once, sign that exact string with a timestamp through
 * LoginRequestSigner, and send the same string. The login variant also sends a normalized
 * organization and resolves its URL against a configured base address.
 */
using Newtonsoft.Json;
using Solviren.App.Desktop.Services.Exceptions;
using Solviren.App.Desktop.Services.Helper;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Solviren.App.Desktop.Services.Client;

public class GenericApiClient : IGenericApiClient
{
    /// <summary>
    /// Shared by all calls; its BaseAddress is also the fallback base in ResolveSignedLoginApiUrl.
    /// </summary>
    private readonly HttpClient _client;

    public GenericApiClient(HttpClient client)
    {
        _client = client;
    }

    public async Task<T> GetAsync<T>(string Uri)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, Uri);
        AddDefaultHeaders(request);

        // Unlike the other methods, this await resumes on the captured synchronization context.
        var response = await _client.SendAsync(request).ConfigureAwait(true);
        var responseString = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
            throw new ApiException(responseString);

        return JsonConvert.DeserializeObject<T>(responseString);
    }

    public async Task<Tout> PostAsync<Tin, Tout>(string apiUrl, Tin postObject)
    {
        var serialized = JsonConvert.SerializeObject(postObject);

        using var request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
        request.Content = new StringContent(serialized, Encoding.UTF8, "application/json");
        AddDefaultHeaders(request);

        var response = await _client.SendAsync(request).ConfigureAwait(false);
        var responseString = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
            throw new ApiException(responseString);

        return JsonConvert.DeserializeObject<Tout>(responseString);
    }

    public async Task<Tout> PostSignedLoginAsync<Tin, Tout>(string apiUrl, Tin postObject, string organization, string privateKey)
    {
        var serialized = JsonConvert.SerializeObject(postObject);
        var normalizedOrganization = LoginRequestSigner.NormalizeOrganization(organization);
        var timestamp = LoginRequestSigner.CreateTimestamp(DateTimeOffset.UtcNow);
        // The signature covers the normalized organization, the timestamp and the serialized body,
        // so the x-org and x-timestamp headers and the content below must carry these same values.
        var signature = LoginRequestSigner.Sign(normalizedOrganization, timestamp, serialized, privateKey);

        using var request = new HttpRequestMessage(HttpMethod.Post, ResolveSignedLoginApiUrl(apiUrl));
        request.Content = new StringContent(serialized, Encoding.UTF8, "application/json");
        request.Headers.Add("x-org", normalizedOrganization);
        request.Headers.Add("x-timestamp", timestamp);
        request.Headers.Add("x-signature", signature);
        // Called after x-timestamp is set so the Contains check in AddDefaultHeaders keeps the
        // signed timestamp instead of adding a second one.
        AddDefaultHeaders(request);

        var response = await _client.SendAsync(request).ConfigureAwait(false);
        var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
            throw new ApiException(responseString);

        return JsonConvert.DeserializeObject<Tout>(responseString);
    }

    public async Task<Tout> PostSignedDirectAsync<Tin, Tout>(string apiUrl, Tin postObject, string privateKey)
    {
        var serialized = JsonConvert.SerializeObject(postObject);
        var timestamp = LoginRequestSigner.CreateTimestamp(DateTimeOffset.UtcNow);
        // Signed without an organization, so no x-org header is sent and the URL is used as given.
        var signature = LoginRequestSigner.SignDirect(timestamp, serialized, privateKey);

        using var request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
        request.Content = new StringContent(serialized, Encoding.UTF8, "application/json");
        request.Headers.Add("x-timestamp", timestamp);
        request.Headers.Add("x-signature", signature);
        AddDefaultHeaders(request);

        var response = await _client.SendAsync(request).ConfigureAwait(false);
        var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
            throw new ApiException(responseString);

        return JsonConvert.DeserializeObject<Tout>(responseString);
    }

    private static void AddDefaultHeaders(HttpRequestMessage request)
    {
        // Read from the executing assembly's file on every request.
        var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        var timestamp = LoginRequestSigner.CreateTimestamp(DateTimeOffset.UtcNow);

        request.Headers.Add("x-source-app", "windows");
        request.Headers.Add("x-source-app-version", version);
        request.Headers.Add("x-source-os-version", RuntimeInformation.OSDescription);

        // Signed requests already carry the timestamp that was signed; adding another would give
        // the header two values.
        if (!request.Headers.Contains("x-timestamp"))
        {
            request.Headers.Add("x-timestamp", timestamp);
        }
    }

    private Uri ResolveSignedLoginApiUrl(string apiUrl)
    {
        var configuredBaseUrl = System.Configuration.ConfigurationManager.AppSettings["LoginSignatureApiBaseUrl"];
        // A missing or non-absolute setting makes TryCreate fail, falling back to the client's
        // BaseAddress; with neither, this throws before anything is sent.
        var baseUri = Uri.TryCreate(configuredBaseUrl, UriKind.Absolute, out var configuredUri)
            ? configuredUri
            : _client.BaseAddress ?? throw new InvalidOperationException("No API base URL is configured.");

        return new Uri(
            baseUri.AbsoluteUri.EndsWith("/", StringComparison.Ordinal)
                ? baseUri
                : new Uri(baseUri.AbsoluteUri + "/"),
            apiUrl.TrimStart('/'));
    }

    /// <summary>
    /// Reports only whether the status was successful; the body is never read and failure statuses
    /// do not throw.
    /// </summary>
    public async Task<bool> PostAsync<T>(string apiUrl, T postObject)
    {
        var serialized = JsonConvert.SerializeObject(postObject);

        using var request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
        request.Content = new StringContent(serialized, Encoding.UTF8, "application/json");
        AddDefaultHeaders(request);

        var response = await _client.SendAsync(request).ConfigureAwait(false);
        return response.IsSuccessStatusCode;
    }
}
