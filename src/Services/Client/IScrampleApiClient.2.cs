/*
 * Declares the asynchronous calls the desktop app makes for registration, authentication, device
 * removal, version and config lookups, and user existence checks. Every method returns a task of
 * BaseApiResponseModel wrapping a call-specific payload, so callers unwrap one envelope shape.
 */
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Services.Client {
    public interface IScrampleApiClient {
        /// <summary>
        /// The two UserRegistrationAsync overloads differ only by model type, so the compiler picks
        /// one from the argument's static type, and a bare null argument would be ambiguous.
        /// </summary>
        Task<BaseApiResponseModel<UserRegistrationResponseModel>> UserRegistrationAsync(UserFinalRegistrationModel model);
        Task<BaseApiResponseModel<UserRegistrationResponseModel>> UserRegistrationAsync(UserInitialRegistrationModel model);
        Task<BaseApiResponseModel<UserAuthenticateResponseModel>> UserInitialAuthenticationAsync(UserAuthenticateRequestModel authenticateRequestModel);
        Task<BaseApiResponseModel<UserAuthenticateResponseModel>> UserFinalAuthenticationAsync(UserAuthenticateRequestModel authenticateRequestModel);
        Task<BaseApiResponseModel<UserAuthenticateResponseModel>> ConfirmAuthentcationVerification(UserAuthenticateRequestModel authenticateRequestModel);
        Task<BaseApiResponseModel<UserRegistrationResponseDto>> CheckEmailorActivationCodeExistAsync(UserInitialRegistration userRegistrationModel);
        Task<BaseApiResponseModel<UserAuthenticateResponseModel>> RemoveDeviceDeletedUserAsync(string email, string suid);
        Task<BaseApiResponseModel<UserRegistrationResponseDto>> RemoveDeviceDeleteFromDesktopAsync(DeviceDeleteDesktopModel deviceDeleteDesktopModel);
        /// <summary>
        /// GetVersionAsync takes no input, while SetVersionAsync and GetConfigValuesAsync both take
        /// a ConfigRequestModel.
        /// </summary>
        Task<BaseApiResponseModel<VersionResponseModel>> GetVersionAsync();
        Task<BaseApiResponseModel<VersionResponseModel>> SetVersionAsync(ConfigRequestModel versionRequsetModel);
        Task<BaseApiResponseModel<UserExistResponseModel>> UserExistanceCheckAsync(List<UserExistanceRequestModel> model);
        Task<BaseApiResponseModel<ConfigValuesModel>> GetConfigValuesAsync(ConfigRequestModel configValuesModel);
    }
}
