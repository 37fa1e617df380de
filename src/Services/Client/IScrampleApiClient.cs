/*
 * Typed calls the desktop app makes for registration, authentication, device removal, version and
 * config lookups, and user-existence checks. Each call wraps its result in an HttpEnvelope of a
 * response type. The authentication calls and the device-removal call also take an organization
 * and a private key, matching the parameters of the signed login POST on the generic client.
 */
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Services.Client;

public interface IScrampleApiClient
{
    Task<HttpEnvelope<UserRegistrationResponseModel>> UserRegistrationAsync(UserFinalRegistrationModel model);
    /// <summary>
    /// Initial and final authentication share request and response types, as does the confirmation
    /// call below.
    /// </summary>
    Task<HttpEnvelope<UserAuthenticateResponseModel>> UserInitialAuthenticationAsync(UserAuthenticateRequestModel authenticateRequestModel, string organization, string privateKey);
    Task<HttpEnvelope<UserAuthenticateResponseModel>> UserFinalAuthenticationAsync(UserAuthenticateRequestModel authenticateRequestModel, string organization, string privateKey);
    Task<HttpEnvelope<UserAuthenticateResponseModel>> ConfirmAuthentcationVerification(UserAuthenticateRequestModel authenticateRequestModel, string organization, string privateKey);
    Task<HttpEnvelope<UserRegistrationResponseDto>> CheckEmailorActivationCodeExistAsync(UserInitialRegistration userRegistrationModel);
    Task<HttpEnvelope<UserRegistrationResponseDto>> RemoveDeviceDeleteFromDesktopAsync(DeviceDeleteDesktopModel deviceDeleteDesktopModel, string organization, string privateKey);
    Task<HttpEnvelope<VersionResponseModel>> SetVersionAsync(ConfigRequestModel versionRequsetModel);
    /// <summary>
    /// Takes a list, so several users are checked in one call.
    /// </summary>
    Task<HttpEnvelope<UserExistResponseModel>> UserExistanceCheckAsync(List<UserExistanceRequestModel> model);
    Task<HttpEnvelope<ConfigValuesModel>> GetConfigValuesAsync(ConfigRequestModel configValuesModel);
}
