/*
 * Maps registration, verification, device-removal, version and configuration calls onto fixed
 * endpoint paths and runs each through IGenericApiClient, wrapping the outcome in
 * BaseApiResponseModel. Every method hands the inherited TryExecuteAsync two delegates: the first
 * performs the request and derives a success flag from the returned model, and the second builds
 * an unsuccessful result around a freshly constructed empty model. Most calls count as successful
 * only when both ErrorCode and ResultCode are zero; GetVersionAsync checks ErrorCode alone. GET
 * calls that take arguments build their query string with FormUrlEncodedContent, so values arrive
 * form-encoded.
 */
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Models;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Solviren.App.Desktop.Services.Client
{
    public class ScrampleApiClient : BaseClient, IScrampleApiClient
    {
        private readonly IGenericApiClient _genericApiClient;
        /// <summary>
        /// These paths are relative, so HttpClient resolves them against the base address of the
        /// client behind the generic API client.
        /// </summary>
        private const string UserRegInitialUrl = "orguser/register";
        private const string UserRegisterUrl = "desktop/user/register";
        private const string UserIntialAuthUrl = "verify/did";
        private const string UserFinalVerifyValidationUrl = "verify/validationCode";
        private const string UserExistUrl = "user/registration/validate";
        private const string ConfirmAuthUrl = "confirm/qid";
        /// <summary>
        /// Ends in '?' so RemoveDeviceDeletedUserAsync can append its query string directly.
        /// </summary>
        private const string DeviceDeletedUrl = "desktop/device?";
        /// <summary>
        /// Shared by GetVersionAsync, which sends a GET, and SetVersionAsync, which POSTs a
        /// ConfigRequestModel; the two differ only in verb, payload and success check.
        /// </summary>
        private const string GetVersionUrl = "desktop/initialize?requestType=version";
        private const string DeviceDeleteDesktopUrl = "device/manage";
        /// <summary>
        /// Used by UserExistanceCheckAsync, which POSTs a list of request models to this path.
        /// </summary>
        private const string DeviceDeleteUserExistanceUrl = "desktop/initialize?requestType=usersNotExist";
        private const string GetConfigUrl = "desktop/initialize?requestType=desktopConfig";


        public ScrampleApiClient(IGenericApiClient genericApiClient)
        {
            _genericApiClient = genericApiClient;
        }

        public async Task<BaseApiResponseModel<UserRegistrationResponseModel>> UserRegistrationAsync(UserFinalRegistrationModel model)
        {
            // The fallback delegate's result has success false and a new empty model, so that path
            // hands callers a non-null payload; its parameter is not consulted.
            return await TryExecuteAsync(async () =>
            {
                // A non-success HTTP status makes the generic client throw ApiException inside
                // this lambda, so that case never reaches the success check below.
                var response = await _genericApiClient.PostAsync<UserFinalRegistrationModel, UserRegistrationResponseModel>(UserRegisterUrl, model);
                // Both codes must be zero: ErrorCode 0 with ResultCode 1 gives false, yet the
                // server's model is still returned for the caller to inspect.
                return new BaseApiResponseModel<UserRegistrationResponseModel>((response.ErrorCode == 0 && response.ResultCode == 0), response);
            }, response => new BaseApiResponseModel<UserRegistrationResponseModel>(false, new UserRegistrationResponseModel()));
        }

        /// <summary>
        /// Same shape as the final-registration overload, but the parameter type selects this
        /// overload and sends the model to orguser/register instead.
        /// </summary>
        public async Task<BaseApiResponseModel<UserRegistrationResponseModel>> UserRegistrationAsync(UserInitialRegistrationModel model)
        {
            return await TryExecuteAsync(async () =>
            {
                var response = await _genericApiClient.PostAsync<UserInitialRegistrationModel, UserRegistrationResponseModel>(UserRegInitialUrl, model);
                return new BaseApiResponseModel<UserRegistrationResponseModel>((response.ErrorCode == 0 && response.ResultCode == 0), response);
            }, response => new BaseApiResponseModel<UserRegistrationResponseModel>(false, new UserRegistrationResponseModel()));
        }
        /// <summary>
        /// The three authentication steps share request and response types and differ only in the
        /// endpoint they post to.
        /// </summary>
        public async Task<BaseApiResponseModel<UserAuthenticateResponseModel>> UserInitialAuthenticationAsync(UserAuthenticateRequestModel authenticateRequestModel)
        {
            return await TryExecuteAsync(async () =>
            {
                var response = await _genericApiClient.PostAsync<UserAuthenticateRequestModel, UserAuthenticateResponseModel>(UserIntialAuthUrl, authenticateRequestModel);
                return new BaseApiResponseModel<UserAuthenticateResponseModel>((response.ErrorCode == 0 && response.ResultCode == 0), response);
            }, response => new BaseApiResponseModel<UserAuthenticateResponseModel>(false, new UserAuthenticateResponseModel()));
        }

        public async Task<BaseApiResponseModel<UserAuthenticateResponseModel>> ConfirmAuthentcationVerification(UserAuthenticateRequestModel authenticateRequestModel)
        {
            return await TryExecuteAsync(async () =>
            {
                var response = await _genericApiClient.PostAsync<UserAuthenticateRequestModel, UserAuthenticateResponseModel>(ConfirmAuthUrl, authenticateRequestModel);
                return new BaseApiResponseModel<UserAuthenticateResponseModel>((response.ErrorCode == 0 && response.ResultCode == 0), response);
            }, response => new BaseApiResponseModel<UserAuthenticateResponseModel>(false, new UserAuthenticateResponseModel()));
        }

        public async Task<BaseApiResponseModel<UserAuthenticateResponseModel>> UserFinalAuthenticationAsync(UserAuthenticateRequestModel authenticateRequestModel)
        {
            return await TryExecuteAsync(async () =>
            {
                var response = await _genericApiClient.PostAsync<UserAuthenticateRequestModel, UserAuthenticateResponseModel>(UserFinalVerifyValidationUrl, authenticateRequestModel);
                return new BaseApiResponseModel<UserAuthenticateResponseModel>((response.ErrorCode == 0 && response.ResultCode == 0), response);
            }, response => new BaseApiResponseModel<UserAuthenticateResponseModel>(false, new UserAuthenticateResponseModel()));
        }

        /// <summary>
        /// Posts the details as a JSON body; CheckEmailorActivationCodeExistQueryAsync reaches the
        /// same path with a GET and query parameters.
        /// </summary>
        public async Task<BaseApiResponseModel<UserRegistrationResponseDto>> CheckEmailorActivationCodeExistAsync(UserInitialRegistration userRegistrationModel)
        {
            return await TryExecuteAsync(async () =>
            {
                var response = await _genericApiClient.PostAsync<UserInitialRegistration, UserRegistrationResponseDto>(UserExistUrl, userRegistrationModel);
                return new BaseApiResponseModel<UserRegistrationResponseDto>((response.ErrorCode == 0 && response.ResultCode == 0), response);
            }, response => new BaseApiResponseModel<UserRegistrationResponseDto>(false, new UserRegistrationResponseDto()));
        }

        public async Task<BaseApiResponseModel<UserAuthenticateResponseModel>> CheckEmailorActivationCodeExistQueryAsync(string email, string activationCode, string timeStamp)
        {
            return await TryExecuteAsync(async () =>
            {
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("activationCode", activationCode),
                    new KeyValuePair<string, string>("timeStamp", timeStamp),
                    new KeyValuePair<string, string>("orgEmail",email),
                });
                var queryString = await content.ReadAsStringAsync();
                // The '?' is added here because UserExistUrl does not contain one.
                var response = await _genericApiClient.GetAsync<UserAuthenticateResponseModel>(UserExistUrl + "?" + queryString);
                return new BaseApiResponseModel<UserAuthenticateResponseModel>((response.ErrorCode == 0 && response.ResultCode == 0), response);
            }, response => new BaseApiResponseModel<UserAuthenticateResponseModel>(false, new UserAuthenticateResponseModel()));
        }

        public async Task<BaseApiResponseModel<UserAuthenticateResponseModel>> RemoveDeviceDeletedUserAsync(string email, string suid)
        {
            return await TryExecuteAsync(async () =>
            {
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("orgEmail",email),
                    new KeyValuePair<string, string>("suid", suid)
                });
                var queryString = await content.ReadAsStringAsync();
                var response = await _genericApiClient.GetAsync<UserAuthenticateResponseModel>(DeviceDeletedUrl + queryString);
                return new BaseApiResponseModel<UserAuthenticateResponseModel>((response.ErrorCode == 0 && response.ResultCode == 0), response);
            }, response => new BaseApiResponseModel<UserAuthenticateResponseModel>(false, new UserAuthenticateResponseModel()));
        }

        public async Task<BaseApiResponseModel<UserRegistrationResponseDto>> RemoveDeviceDeleteFromDesktopAsync(DeviceDeleteDesktopModel deviceDeleteDesktopModel)
        {
            return await TryExecuteAsync(async () =>
            {
                // The reply is read as the registration DTO type and judged by the same two-code
                // rule.
                var response = await _genericApiClient.PostAsync<DeviceDeleteDesktopModel, UserRegistrationResponseDto>(DeviceDeleteDesktopUrl, deviceDeleteDesktopModel);
                return new BaseApiResponseModel<UserRegistrationResponseDto>((response.ErrorCode == 0 && response.ResultCode == 0), response);
            }, response => new BaseApiResponseModel<UserRegistrationResponseDto>(false, new UserRegistrationResponseDto()));
        }

        public async Task<BaseApiResponseModel<VersionResponseModel>> GetVersionAsync()
        {
            return await TryExecuteAsync(async () =>
            {
                var response = await _genericApiClient.GetAsync<VersionResponseModel>(GetVersionUrl);
                // Only ErrorCode is checked, so a reply with ErrorCode 0 and ResultCode 3 still
                // counts as success.
                return new BaseApiResponseModel<VersionResponseModel>(response.ErrorCode == 0, response);
            }, response => new BaseApiResponseModel<VersionResponseModel>(false, new VersionResponseModel()));
        }

        public async Task<BaseApiResponseModel<VersionResponseModel>> SetVersionAsync(ConfigRequestModel versionRequsetModel)
        {
            return await TryExecuteAsync(async () =>
            {
                // Uses the same path GetVersionAsync reads with GET, but here both codes must be
                // zero for success.
                var response = await _genericApiClient.PostAsync<ConfigRequestModel, VersionResponseModel>(GetVersionUrl, versionRequsetModel);
                return new BaseApiResponseModel<VersionResponseModel>((response.ErrorCode == 0 && response.ResultCode == 0), response);
            }, response => new BaseApiResponseModel<VersionResponseModel>(false, new VersionResponseModel()));
        }

        public async Task<BaseApiResponseModel<UserExistResponseModel>> UserExistanceCheckAsync(List<UserExistanceRequestModel> model)
        {
            return await TryExecuteAsync(async () =>
            {
                // The whole list is serialized into a single JSON array body, so one request
                // covers every entry.
                var response = await _genericApiClient.PostAsync<List<UserExistanceRequestModel>, UserExistResponseModel>(DeviceDeleteUserExistanceUrl, model);
                return new BaseApiResponseModel<UserExistResponseModel>((response.ErrorCode == 0 && response.ResultCode == 0), response);
            }, response => new BaseApiResponseModel<UserExistResponseModel>(false, new UserExistResponseModel()));
        }

        public async Task<BaseApiResponseModel<ConfigValuesModel>> GetConfigValuesAsync(ConfigRequestModel configValuesModel)
        {
            return await TryExecuteAsync(async () =>
            {
                // Configuration values are requested with a POST whose body is the request model,
                // unlike the version read, which sends no body.
                var response = await _genericApiClient.PostAsync<ConfigRequestModel, ConfigValuesModel>(GetConfigUrl, configValuesModel);
                return new BaseApiResponseModel<ConfigValuesModel>((response.ErrorCode == 0 && response.ResultCode == 0), response);
            }, response => new BaseApiResponseModel<ConfigValuesModel>(false, new ConfigValuesModel()));
        }
    }
}
