/*
 * Single asynchronous contract that yields a VersionResponseModel from handling the app version.
 */
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Services.Interface {
    public interface IValidationService {
        Task<VersionResponseModel> HandleAppVersionAsync();
    }
}
