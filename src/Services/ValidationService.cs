/*
 * Fetches the app's minimum and latest versions from the API client and copies them into a
 * VersionResponseModel. Any response it can't use becomes a UserException, so callers only get a
 * filled-in model.
 */
using Solviren.App.Desktop.Services.Client;
using Solviren.App.Desktop.Services.Exceptions;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.ViewModels;

namespace Solviren.App.Desktop.Services;

public class ValidationService : ViewModelBase, IValidationService
{
    private readonly IScrampleApiClient _scrampleApiClient;

    public ValidationService(IScrampleApiClient scrampleApiClient)
    {
        _scrampleApiClient = scrampleApiClient;
    }

    /// <summary>
    /// Sends a config request of type "version", then copies Latest and Min from the response into
    /// a new model.
    /// </summary>
    public async Task<VersionResponseModel> HandleAppVersionAsync()
    {
        var request = new ConfigRequestModel
        {
            RequestType = "version"
        };

        var response = await _scrampleApiClient.SetVersionAsync(request);
        // A null response, a false Success or a null Data all fall through to the throw.
        if (response != null && response.Success && response.Data != null)
        {
            return new VersionResponseModel
            {
                Version = new VersionInfo
                {
                    Latest = response.Data.Version.Latest,
                    Min = response.Data.Version.Min
                }
            };
        }

        // The generic message hides which of the three checks failed.
        throw new UserException("Unhandled Exception");
    }
}
