/*
 * Wraps an injected HttpClient so callers get results deserialized from JSON. GET and typed POST
 * calls carry x-source-app, app-version and OS-version headers, read the body as a string, and
 * throw ApiException with that body when the status is not successful. The untyped POST overload
 * sends no such headers and does not throw on a failed status; it returns only whether the status
 * was successful.
 */
using Newtonsoft.Json;
using Solviren.App.Desktop.Services;
using Solviren.App.Desktop.Services.Exceptions;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;


namespace Solviren.App.Desktop.Services.Client
{
    public class GenericApiClient : IGenericApiClient
    {
        private readonly HttpClient _client;

        public GenericApiClient(HttpClient client)
        {
            _client = client;
        }

        public async Task<T> GetAsync<T>(string Uri)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, Uri);
            // The product version is read from the executing assembly's file on every call, so the
            // header follows whatever binary is installed; the OS text comes from the runtime.
            var assemblyPath = Assembly.GetExecutingAssembly().Location;
            var installedVer = FileVersionInfo.GetVersionInfo(assemblyPath).ProductVersion;
            var sosVersion = RuntimeInformation.OSDescription;
            // Here the headers go on the request itself, while the typed POST attaches them to the
            // content headers instead.
            request.Headers.Add("x-source-app", "windows");
            request.Headers.Add("x-source-app-version", installedVer);
            request.Headers.Add("x-source-os-version", sosVersion);
            var response = await _client.SendAsync(request).ConfigureAwait(true);
            var responseString = await response.Content.ReadAsStringAsync();

           
            // The body is read before the status check so a failed call can throw ApiException
            // carrying the server's text; only successful bodies are deserialized into T.
            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException(responseString);
            }
            var result = JsonConvert.DeserializeObject<T>(responseString);
            return result;
        }

        public async Task<Tout> PostAsync<Tin, Tout>(string apiUrl, Tin postObject)
        {
            // The payload is serialized with Newtonsoft and sent as UTF-8 application/json.
            var content = new StringContent(JsonConvert.SerializeObject(postObject), Encoding.UTF8, "application/json");
            var assemblyPath = Assembly.GetExecutingAssembly().Location;
            var installedVer = FileVersionInfo.GetVersionInfo(assemblyPath).ProductVersion;
            var sosVersion = RuntimeInformation.OSDescription;
            content.Headers.Add("x-source-app", "windows");
            content.Headers.Add("x-source-app-version", installedVer);
            content.Headers.Add("x-source-os-version", sosVersion);
            var response = await _client.PostAsync(apiUrl, content).ConfigureAwait(false);
            var responseString = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException(responseString);
            }
            return JsonConvert.DeserializeObject<Tout>(responseString);
        }

        public async Task<bool> PostAsync<T>(string apiUrl, T postObject)
        {
            // Sent with StringContent's default text/plain type and without the x-source headers;
            // the body is read but only the status decides the result, so a non-success code
            // yields false instead of throwing.
            var content = new StringContent(JsonConvert.SerializeObject(postObject));

            var response = await _client.PostAsync(apiUrl, content).ConfigureAwait(false);
            var responseString = await response.Content.ReadAsStringAsync();

            return response.IsSuccessStatusCode;
        }
    }
}
