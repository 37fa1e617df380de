namespace Solviren.App.Desktop.Services.Client {
    /// <summary>
    /// Thin typed HTTP client. Callers pick the request and response shapes through the type
    /// arguments.
    /// </summary>
    public interface IGenericApiClient {
        /// <summary>
        /// Sends an asynchronous GET request to the specified URI and returns the associated content.
        /// </summary>
        /// <typeparam name="T">The type of the content to be returned.</typeparam>
        /// <param name="Uri">The URI of the request.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task<T> GetAsync<T>(string Uri);
        /// <summary>
        /// Sends a POST request to the specified API URL with the specified request object and returns the response object.
        /// </summary>
        /// <typeparam name="Tin">The type of the request object.</typeparam>
        /// <typeparam name="Tout">The type of the response object.</typeparam>
        /// <param name="apiUrl">The URL of the API.</param>
        /// <param name="postObject">The request object.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the response object.</returns>
        Task<Tout> PostAsync<Tin, Tout>(string apiUrl, Tin postObject);
        /// <summary>
        /// Sends an asynchronous POST request to the specified API URL with the provided request object.
        /// </summary>
        /// <typeparam name="T">The type of the request object.</typeparam>
        /// <param name="apiUrl">The URL of the API.</param>
        /// <param name="postObject">The request object.</param>
        /// <returns>A task representing the asynchronous operation. The task result is a boolean value indicating the success of the operation.</returns>
        Task<bool> PostAsync<T>(string apiUrl, T postObject);
    }
}
