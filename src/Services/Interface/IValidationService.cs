/*
 * One asynchronous call returning a VersionResponseModel for handling the app's version.
 */
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Services.Interface
{
    public interface IValidationService
    {
        Task<VersionResponseModel> HandleAppVersionAsync();
    }
}
