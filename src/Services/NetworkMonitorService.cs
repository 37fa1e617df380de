/*
 * Watches the operating system's network address changes and tells subscribers, after a one-second
 * quiet period, that availability may have changed. It also checks internet reachability by
 * sending a GET to a configured heartbeat URL. The address-change handler debounces through one
 * shared CancellationTokenSource that is swapped atomically. The heartbeat check logs only when
 * its outcome changes, keeping the last outcome in GlobalVariables between calls. Dispose
 * unsubscribes, cancels any pending debounce and releases the logging provider.
 */
using System.Net.Http;
using System.Net.NetworkInformation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Solviren.App.Desktop.Services.Models;
using NLog.Extensions.Logging;
using System.Net.Sockets;
using Solviren.App.Desktop.Helpers;

namespace Solviren.App.Desktop.Services;

public class NetworkMonitorService : IDisposable
{
    private readonly Microsoft.Extensions.Logging.ILogger _logger;
    private readonly ServiceProvider _serviceProvider;
    private CancellationTokenSource _debounceToken;
    private bool _disposed;
    public event EventHandler NetworkAvailabilityChanged;
    /// <summary>
    /// Created when the type is initialized, so first touching Shared subscribes one instance to
    /// address changes until it is disposed.
    /// </summary>
    public static NetworkMonitorService Shared { get; } = new NetworkMonitorService();

    public NetworkMonitorService()
    {
        // Each instance builds its own provider for NLog logging, read from nlog.config at
        // Information level. The provider is kept in a field so Dispose can release it.
        var services = new ServiceCollection()
            .AddLogging(builder =>
            {
                builder.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Information);
                builder.AddNLog("nlog.config");
            });

        _serviceProvider = services.BuildServiceProvider();
        var loggerFactory = _serviceProvider.GetService<ILoggerFactory>()!;
        _logger = loggerFactory.CreateLogger<NetworkMonitorService>();

        NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
    }

    private async void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
    {
        // Cancelling makes the earlier handler's delay throw TaskCanceledException, which is
        // caught below, so that handler raises nothing. Each handler waits on its own token, so a
        // handler on another thread never reads a source that this one disposed.
        var debounceToken = new CancellationTokenSource();
        var token = debounceToken.Token;
        // Exchange stores the new source and returns the old one in one atomic step, so two racing
        // handlers each cancel only the source they replaced.
        var previousToken = Interlocked.Exchange(ref _debounceToken, debounceToken);
        previousToken?.Cancel();
        previousToken?.Dispose();

        try
        {
            // Example: address changes at 0 ms, 300 ms and 700 ms raise the event once, at about
            // 1700 ms.
            await Task.Delay(1000, token)
                .ConfigureAwait(false);
            NetworkAvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (TaskCanceledException)
        {
        }
    }

    public async Task<bool> IsInternetAvailable()
    {
        var url = System.Configuration.ConfigurationManager.AppSettings["HeartbeatUrl"];

        try
        {
            using var client = new HttpClient();

            var response = await client.GetAsync(url);

            var messageSuccess = response.IsSuccessStatusCode;
            // Logging only when the success flag differs from the recorded one keeps a steady
            // connection from writing a line on every check.
            if (GlobalVariables.PreviousNetworkState != messageSuccess)
            {
                var content = await response.Content.ReadAsStringAsync();
                var statusMessage = HttpStatusCodeHelper.GetStatusCodeMessage(response.StatusCode);

                if (messageSuccess)
                {
                    _logger.LogInformation(
                        "Heartbeat | Connected | StatusCode: {StatusCodeValue} - {StatusMessage} | Response: {ResponseContent}",
                        (int)response.StatusCode,
                        statusMessage,
                        content);
                }
                else
                {
                    _logger.LogWarning(
                        "Heartbeat | Disconnected | StatusCode: {StatusCodeValue} - {StatusMessage} | Response: {ResponseContent}",
                        (int)response.StatusCode,
                        statusMessage,
                        content);
                }

                GlobalVariables.PreviousNetworkState = messageSuccess;
            }

            return messageSuccess;
        }
        catch (HttpRequestException httpEx)
        {
            string errorMessage;

            if (httpEx.InnerException is SocketException socketEx)
            {
                errorMessage = socketEx.SocketErrorCode == SocketError.HostNotFound
                    ? "No Connection Found"
                    : "Network Error";
            }
            else
            {
                errorMessage = $"Unexpected Error | {httpEx.Message}";
            }
            // Repeated failures with the same message are logged once until the message changes.
            if (GlobalVariables.PreviousErrorMessage != errorMessage)
            {
                _logger.LogError("Regular Heartbeat | {Message}", errorMessage);

                GlobalVariables.PreviousErrorMessage = errorMessage;
            }

            return false;
        }
    }

    public void Dispose()
    {
        // Repeated Dispose calls do nothing after the first.
        if (_disposed)
            return;

        _disposed = true;

        NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;

        // Cancelling wakes a pending delay, so its handler raises no event after disposal.
        _debounceToken?.Cancel();
        _debounceToken?.Dispose();
        _debounceToken = null;

        _serviceProvider?.Dispose();
    }
}
