/*
 * Checks whether the machine has a network connection and whether the product's ping endpoint
 * answers. It also relays the system's network-availability changes as an event of its own.
 * IsInternetAvailable reads the product name from app settings and passes it to
 * GetApiUrlBasedOnProduct to choose the endpoint, then treats any 2xx reply as online.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Solviren.App.Desktop.Helpers
{
    public class NetworkMonitor
    {
        private readonly ILogger _appLogger;
        /// <summary>
        /// Each instance subscribes to the static NetworkChange event, so every instance raises its
        /// own NetworkAvailabilityChanged.
        /// </summary>
        public NetworkMonitor(ILoggerFactory logfactory)
        {
            _appLogger = logfactory.CreateLogger(typeof(Pages.Login.LoginViewModel));
            // Subscribe to network availability change event
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        public event EventHandler NetworkAvailabilityChanged;

        /// <summary>
        /// The new state in e.IsAvailable is dropped and empty args are sent, so listeners must
        /// call IsNetworkAvailable or IsInternetAvailable themselves.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
        {
            NetworkAvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// True only means some interface is up; it says nothing about reaching the API.
        /// </summary>
        public bool IsNetworkAvailable()
        {
            // Check for network availability
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public async Task<bool> IsInternetAvailable()
        {
            // A missing ProductName key gives null, which matches no case and falls to the demo
            // endpoint.
            string productapiUrl = GetApiUrlBasedOnProduct(ConfigurationSettings.AppSettings["ProductName"]);

            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    HttpResponseMessage response = await httpClient.GetAsync(productapiUrl);

                    // A non-2xx reply such as 503 returns false without logging; only request
                    // failures and cancellations are logged, and any other exception propagates.
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                // A failed request, a timeout or a cancellation counts as no internet.
                _appLogger.LogError(ex, string.Empty);

                return false;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive; "Solviren" alone maps to production.
        /// </summary>
        public static string GetApiUrlBasedOnProduct(string productName)
        {
            string productapiUrl;
            switch (productName)
            {
                case "Solviren DEV":
                    productapiUrl = "https://dev.identity-service.example/api/v1/ping";
                    break;
                case "Solviren QA":
                    productapiUrl = "https://qa.identity-service.example/api/v1/ping";
                    break;
                case "Solviren UAT":
                    productapiUrl = "https://uat.identity-service.example/api/v1/ping";
                    break;
                case "Solviren":
                    productapiUrl = "https://prod.identity-service.example/api/v1/ping";
                    break;
                // Unmatched names land here, so "Solviren dev" differs in case and gets the demo
                // endpoint, not the DEV one.
                default:
                    productapiUrl = "https://demo.identity-service.example/api/v1/ping";
                    break;
            }
            return productapiUrl;
        }
    }
}
