using Solviren.App.Desktop.Services.Exceptions;
using System.Net.Http;

namespace Solviren.App.Desktop.Services.Client
{
    /// <summary>
    /// Base of the typed API clients.
    /// </summary>
    public abstract class BaseClient
    {
        /// <summary>
        /// Runs the call; when the server answers with a non-2xx status (ApiException) or the
        /// transport fails or times out, returns what onError builds from the exception instead.
        /// </summary>
        protected async Task<T> TryExecuteAsync<T>(Func<Task<T>> action, Func<Exception, T> onError)
        {
            try
            {
                return await action().ConfigureAwait(true);
            }
            catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
            {
                return onError(ex);
            }
        }
    }
}
