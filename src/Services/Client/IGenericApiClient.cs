/*
 * Generic client contract with typed GET and POST, plus signed POST variants that take a private
 * key, the login one also an organization.
 */
namespace Solviren.App.Desktop.Services.Client
{
    public interface IGenericApiClient
    {
        Task<T> GetAsync<T>(string Uri);
        Task<Tout> PostAsync<Tin, Tout>(string apiUrl, Tin postObject);
        Task<Tout> PostSignedLoginAsync<Tin, Tout>(string apiUrl, Tin postObject, string organization, string privateKey);
        Task<Tout> PostSignedDirectAsync<Tin, Tout>(string apiUrl, Tin postObject, string privateKey);
        /// <summary>
        /// Overload returning only a bool rather than a typed result.
        /// </summary>
        Task<bool> PostAsync<T>(string apiUrl, T postObject);
    }
}
