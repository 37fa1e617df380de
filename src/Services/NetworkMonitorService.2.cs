/*
 * Watches for network address changes and tells subscribers about them, and checks internet
 * reachability by requesting a configured heartbeat URL. The constructor builds its own logging
 * container backed by NLog and subscribes to the static address-change event. A burst of address
 * changes raises NetworkAvailabilityChanged only once. Heartbeat results and error messages are
 * compared with values kept in GlobalVariables, so the log records transitions rather than every
 * check.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using Solviren.App.Desktop.Services.Models;
using System.Configuration;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Solviren.App.Desktop.Services
{
    public class NetworkMonitorService
    {
        private readonly ILogger _logger;
        private readonly ServiceProvider _serviceProvider;
        public NetworkMonitorService()
        {
            _serviceProvider = new Microsoft.Extensions.DependencyInjection.ServiceCollection()
            .AddLogging(logBuilder => {
                logBuilder.SetMinimumLevel(LogLevel.Information);
                logBuilder.AddNLog("nlog.config");
            }).BuildServiceProvider();

            var loggerFactory = _serviceProvider.GetService<ILoggerFactory>();
            _logger = loggerFactory.CreateLogger(typeof(NetworkMonitorService));
            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
        }

        public event EventHandler NetworkAvailabilityChanged;

        private CancellationTokenSource _debounceToken;
        private async void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // Cancelling the pending delay makes each new change restart the one-second wait;
            // changes at 0 ms and 400 ms raise the event once, near 1400 ms, and the earlier
            // handler ends in the swallowed cancellation.
            _debounceToken?.Cancel();
            _debounceToken = new CancellationTokenSource();

            try
            {
                await Task.Delay(1000, _debounceToken.Token);
                NetworkAvailabilityChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (TaskCanceledException) { }
        }

        public async Task<bool> IsInternetAvailable()
        {
            var heartbeatUrl = ConfigurationManager.AppSettings["HeartbeatUrl"];
            try
            {

                using (var httpClient = new HttpClient())
                {
                    var response = await httpClient.GetAsync(heartbeatUrl);
                    var connected = response.IsSuccessStatusCode;

                    // Only a change from the last recorded state is logged, so repeated checks
                    // with the same outcome stay silent.
                    if (GlobalVariables.PreviousNetworkState != connected)
                    {
                        _logger.LogInformation("Regular Heartbeat: " + (connected ? "Connected" : "Disconnected"));
                        GlobalVariables.PreviousNetworkState = connected;
                    }

                    return connected;
                }
            }
            catch (HttpRequestException ex)
            {

                string errorMessage;
                // A failed host lookup is reported apart from other socket failures; any other
                // cause adds the exception message.
                if (ex.InnerException is SocketException sockEx)
                {
                    if (sockEx.SocketErrorCode == SocketError.HostNotFound)
                    {
                        errorMessage = "No Connection Found";
                    }
                    else
                    {
                        errorMessage = "Network Error";
                    }
                }
                else
                {
                    errorMessage = "Unexpected Error | " + ex.Message;
                }


                // Each distinct error message is logged once; the success path never clears
                // PreviousErrorMessage, so the same error after a recovery is not logged again.
                if (GlobalVariables.PreviousErrorMessage != errorMessage)
                {
                    _logger.LogError("Regular Heartbeat | {Message}", errorMessage);
                    GlobalVariables.PreviousErrorMessage = errorMessage;
                }

                return false;
            }
        }


    }
}
