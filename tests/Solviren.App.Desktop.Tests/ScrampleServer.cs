/*
 * Runs a helper HTTP server as a child process and shares it as an xUnit collection fixture. The
 * constructor launches the process and polls it until it answers, and Dispose shuts it down. Every
 * test class in the collection shares one instance, so values tests put on it through SendAsync
 * last for the tests that follow.
 */
using System.Configuration;
using System.Diagnostics;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;

namespace Solviren.App.Desktop.Tests;

/// <summary>
/// Starts the sign-in server's stand-in (stubs/ScrampleApi, built with this project) on 127.0.0.1
/// at the port of App.config's ScrampleApiBaseUrl, waits until it answers, and stops it when the
/// collection's tests are done. <see cref="SendAsync"/> calls the stand-in's own /stand-in/ route.
/// </summary>
public sealed class ScrampleServer : IDisposable
{
    /// <summary>
    /// The CollectionDefinition below and every [Collection] attribute must use this same name to
    /// share the fixture.
    /// </summary>
    public const string Collection = "ScrampleServer";

    private readonly Process _process;
    private readonly HttpClient _control;

    public ScrampleServer()
    {
        // Only the port is taken from the configured URL. The host is always 127.0.0.1.
        var port = new Uri(ConfigurationManager.AppSettings["ScrampleApiBaseUrl"]!).Port;
        var root = $"http://127.0.0.1:{port}";
        // The server's path is stored in the test assembly's metadata under the key
        // ScrampleApiPath. Single throws if that key is missing or repeated.
        var dll = typeof(ScrampleServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(a => a.Key == "ScrampleApiPath").Value!;
        // Uses the dotnet host named by DOTNET_HOST_PATH when that variable is set, and otherwise
        // "dotnet" from the PATH.
        var dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
        // --urls binds the server to the chosen address, and the Warning log level keeps its
        // console output short.
        _process = Process.Start(new ProcessStartInfo(dotnet, [dll, "--urls", root, "--Logging:LogLevel:Default=Warning"]))!;
        _control = new HttpClient { BaseAddress = new Uri(root + "/stand-in/") };

        using var probe = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
        // Polls every 200 ms for up to 30 seconds, and each probe times out after 2 seconds.
        // Blocking on Result wraps failures in AggregateException, which is swallowed so the loop
        // retries. The loop stops at once if the process has already exited.
        for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
        {
            if (_process.HasExited)
                throw new InvalidOperationException($"The stand-in at {root} exited with code {_process.ExitCode}.");
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException($"The stand-in at {root} did not answer.");
            try
            {
                if (probe.GetAsync(root + "/heartbeat").Result.IsSuccessStatusCode)
                    return;
            }
            catch (AggregateException)
            {
            }
        }
    }

    /// <summary>Calls /stand-in/{path} with a JSON body and returns the JSON reply.</summary>
    public async Task<JsonElement> SendAsync(HttpMethod method, string path, object? body = null)
    {
        using var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) };
        using var response = await _control.SendAsync(request);
        // A non-success status throws, so the test that sent it fails.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    public void Dispose()
    {
        _control.Dispose();
        // The whole process tree is killed, and the method waits for it to exit before disposing.
        if (!_process.HasExited)
            _process.Kill(entireProcessTree: true);
        _process.WaitForExit();
        _process.Dispose();
    }
}

/// <summary>
/// xUnit creates one ScrampleServer before the first test of the collection and disposes it after
/// the last one.
/// </summary>
[CollectionDefinition(ScrampleServer.Collection)]
public sealed class ScrampleServerCollection : ICollectionFixture<ScrampleServer>;
