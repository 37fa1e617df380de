/*
 * Sends the desktop app's registration, login-verification, device-removal and startup-lookup
 * requests through an injected generic HTTP client. Every public method passes a request lambda to
 * the inherited TryExecuteAsync, along with a second lambda that turns the value it is given into
 * an envelope with Success false and that value's Message, so callers always receive an
 * HttpEnvelope. The login and device calls normalize the organization with LoginRequestSigner and
 * post a body signed with the caller's private key, while the registration calls post unsigned.
 * The config, version and user-existence lookups all send a GET to one initialize endpoint, with a
 * JSON payload URL-encoded into the query string.
 */
using Newtonsoft.Json;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Helper;
using Solviren.App.Desktop.Services.Models;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Solviren.App.Desktop.Services.Client
{
    public class ScrampleApiClient:BaseClient, IScrampleApiClient
    {
        /// <summary>
        /// All transport, serialization and signing go through this client; this class only chooses
        /// the path, the body and which signed or unsigned post to call.
        /// </summary>
        private readonly IGenericApiClient _genericApiClient;

        public ScrampleApiClient(IGenericApiClient genericApiClient)
        {
            this._genericApiClient = genericApiClient;

        }

        /// <summary>
        /// Relative endpoint paths handed unchanged to the generic client; the initialize path is
        /// not among them because BuildInitializeUrl assembles it.
        /// </summary>
        private const string UserRegisterUrl = "desktop/user/register";
        private const string UserIntialAuthUrl = "login/verify/code";
        private const string UserFinalVerifyValidationUrl = "login/verify/validation-code";
        private const string UserExistUrl = "user/registration/validate";
        private const string ConfirmAuthUrl = "login/verify/confirm";
        private const string DeviceDeleteDesktopUrl = "device/manage";

        /// <summary>
        /// Unsigned POST of the completed registration model; the response body is read directly as
        /// the envelope type.
        /// </summary>
        public Task<HttpEnvelope<UserRegistrationResponseModel>> UserRegistrationAsync(UserFinalRegistrationModel model)
            => TryExecuteAsync(async () => await _genericApiClient.PostAsync<UserFinalRegistrationModel, HttpEnvelope<UserRegistrationResponseModel>>(UserRegisterUrl, model), 
            response => new HttpEnvelope<UserRegistrationResponseModel> { Success = false, Error = new HttpEnvelopeError { Message = response.Message } });


        public Task<HttpEnvelope<UserAuthenticateResponseModel>> UserInitialAuthenticationAsync(UserAuthenticateRequestModel authenticateRequestModel,string organization, string privateKey)
        => TryExecuteAsync(async () =>
        {
            // A blank or whitespace SUID is sent as null rather than as an empty string, unlike
            // the later login steps, which pass SUID as given.
            var request = new VerifyLoginCodeRequest
            {
                Zid = authenticateRequestModel.ZID,
                Suid = string.IsNullOrWhiteSpace(authenticateRequestModel.SUID) ? null : authenticateRequestModel.SUID,
                Code = authenticateRequestModel.AuthCode
            };

            // Here the organization is used as given, without normalizing: null, empty or
            // whitespace (for example " ") takes the direct signed post, which uses only the
            // private key, and any other value takes the organization-scoped signed login post.
            return string.IsNullOrWhiteSpace(organization)
                ? await _genericApiClient.PostSignedDirectAsync<VerifyLoginCodeRequest, HttpEnvelope<UserAuthenticateResponseModel>>(
                    UserIntialAuthUrl, request, privateKey)
                : await _genericApiClient.PostSignedLoginAsync<VerifyLoginCodeRequest, HttpEnvelope<UserAuthenticateResponseModel>>(
                    UserIntialAuthUrl, request, organization, privateKey);
        },
        response => new HttpEnvelope<UserAuthenticateResponseModel> { Success = false, Error = new HttpEnvelopeError { Message = response.Message } });

        /// <summary>
        /// Confirm step of the login flow: AuthCode is sent as UniqueId together with the Confirm
        /// flag.
        /// </summary>
        public Task<HttpEnvelope<UserAuthenticateResponseModel>> ConfirmAuthentcationVerification(UserAuthenticateRequestModel authenticateRequestModel, string organization, string privateKey)
      => TryExecuteAsync(async () =>
      {
          // The same normalized value goes into the signed body and into the organization argument
          // of the post, so the two cannot differ.
          var normalizedOrganization = LoginRequestSigner.NormalizeOrganization(organization);
          var request = new ConfirmQidLoginRequest
          {
              UniqueId = authenticateRequestModel.AuthCode,
              Zid = authenticateRequestModel.ZID,
              Suid = authenticateRequestModel.SUID,
              Confirm = authenticateRequestModel.Confirm,
              Organization = normalizedOrganization
          };

          return await _genericApiClient.PostSignedLoginAsync<ConfirmQidLoginRequest, HttpEnvelope<UserAuthenticateResponseModel>>(
              ConfirmAuthUrl, request, normalizedOrganization, privateKey);
      },
      response => new HttpEnvelope<UserAuthenticateResponseModel> { Success = false, Error = new HttpEnvelopeError { Message = response.Message } });

        /// <summary>
        /// Final login step: posts the validation code to the validation-code path, with the same
        /// UniqueId, ZID, SUID and normalized-organization layout as the confirm step.
        /// </summary>
        public Task<HttpEnvelope<UserAuthenticateResponseModel>> UserFinalAuthenticationAsync(UserAuthenticateRequestModel authenticateRequestModel, string organization, string privateKey)
        => TryExecuteAsync(async () =>
        {
            var normalizedOrganization = LoginRequestSigner.NormalizeOrganization(organization);
            return await _genericApiClient.PostSignedLoginAsync<VerifyValidationCodeRequest, HttpEnvelope<UserAuthenticateResponseModel>>(
                UserFinalVerifyValidationUrl, new VerifyValidationCodeRequest
            {
                UniqueId = authenticateRequestModel.AuthCode,
                Zid = authenticateRequestModel.ZID,
                Suid = authenticateRequestModel.SUID,
                ValidationCode = authenticateRequestModel.ValidationCode,
                    Organization = normalizedOrganization
                },
                normalizedOrganization,
                privateKey);
        },
        response => new HttpEnvelope<UserAuthenticateResponseModel> { Success = false, Error = new HttpEnvelopeError { Message = response.Message } });

        /// <summary>
        /// Unsigned POST of the initial registration model to the registration-validate path; the
        /// reply is read as a registration DTO envelope.
        /// </summary>
        public Task<HttpEnvelope<UserRegistrationResponseDto>> CheckEmailorActivationCodeExistAsync(UserInitialRegistration userRegistrationModel)
           => TryExecuteAsync(async () => await _genericApiClient.PostAsync<UserInitialRegistration, HttpEnvelope<UserRegistrationResponseDto>>(UserExistUrl, userRegistrationModel),
           response => new HttpEnvelope<UserRegistrationResponseDto> { Success = false, Error = new HttpEnvelopeError { Message = response.Message } });

        /// <summary>
        /// Signed POST of the device model to the device-manage path, with the organization
        /// normalized first, just as in the login steps.
        /// </summary>
        public Task<HttpEnvelope<UserRegistrationResponseDto>> RemoveDeviceDeleteFromDesktopAsync(DeviceDeleteDesktopModel deviceDeleteDesktopModel, string organization, string privateKey)
           => TryExecuteAsync(async () =>
           {
               var normalizedOrganization = LoginRequestSigner.NormalizeOrganization(organization);
               return await _genericApiClient.PostSignedLoginAsync<DeviceDeleteDesktopModel, HttpEnvelope<UserRegistrationResponseDto>>(
                   DeviceDeleteDesktopUrl,
                   deviceDeleteDesktopModel,
                   normalizedOrganization,
                   privateKey);
           },
           response => new HttpEnvelope<UserRegistrationResponseDto> { Success = false, Error = new HttpEnvelopeError { Message = response.Message } });

        /// <summary>
        /// Resolves through VersionAsync, which sends a GET to the initialize endpoint with the
        /// "version" key.
        /// </summary>
        public Task<HttpEnvelope<VersionResponseModel>> SetVersionAsync(ConfigRequestModel versionRequsetModel)
        => TryExecuteAsync(VersionAsync,
           response => new HttpEnvelope<VersionResponseModel> { Success = false, Error = new HttpEnvelopeError { Message = response.Message } });

        /// <summary>
        /// The whole supplied list is serialized into the payload's data property, so a longer list
        /// produces a longer query string.
        /// </summary>
        public Task<HttpEnvelope<UserExistResponseModel>> UserExistanceCheckAsync(List<UserExistanceRequestModel> model)
     => TryExecuteAsync(async () =>
     {
         // The "usersNotExist" key selects the lookup and platform is fixed to "windows"; the JSON
         // properties follow the anonymous type's order: keys, platform, data.
         var url = BuildInitializeUrl(new
         {
             keys = new[]
               {
                "usersNotExist",
            },
             platform = "windows",
             data = model
         });
         // Sent as a GET because all the input travels in the payload query parameter.
         return await _genericApiClient.GetAsync<HttpEnvelope<UserExistResponseModel>>(url);
     },
     response => new HttpEnvelope<UserExistResponseModel> { Success = false, Error = new HttpEnvelopeError { Message = response.Message } });

        /// <summary>
        /// Resolves through ConfigValuesAsync, which asks the initialize endpoint for the
        /// "desktopConfig" key.
        /// </summary>
        public Task<HttpEnvelope<ConfigValuesModel>> GetConfigValuesAsync(ConfigRequestModel configValuesModel)
          => TryExecuteAsync(ConfigValuesAsync,
          response => new HttpEnvelope<ConfigValuesModel> { Success = false, Error = new HttpEnvelopeError { Message = response.Message } });


        private string BuildInitializeUrl(object payload)
        {
            // URL-encoding keeps the JSON braces, quotes and commas from breaking the query
            // string; for example new { keys = new[] { "version" }, platform = "windows" } becomes
            // {"keys":["version"],"platform":"windows"} and then
            // %7B%22keys%22%3A%5B%22version%22%5D%2C%22platform%22%3A%22windows%22%7D.
            string str = WebUtility.UrlEncode(Newtonsoft.Json.JsonConvert.SerializeObject(payload));
            return "desktop/initialize?payload=" + str;
        }

        /// <summary>
        /// Builds the same fixed payload on every call, so repeated calls request an identical URL.
        /// </summary>
        private async Task<HttpEnvelope<ConfigValuesModel>> ConfigValuesAsync()
        {
            var url = BuildInitializeUrl(new
            {
                keys = new[]
                {
                "desktopConfig",
            },
                platform = "windows"
            });
            return await _genericApiClient.GetAsync<HttpEnvelope<ConfigValuesModel>>(url);
        }

        /// <summary>
        /// Same shape as ConfigValuesAsync but with the "version" key; the reply is read as a
        /// VersionResponseModel envelope.
        /// </summary>
        private async Task<HttpEnvelope<VersionResponseModel>> VersionAsync()
        {
            var url = BuildInitializeUrl(new
            {
                keys = new[]
                   {
                "version",
            },
                platform = "windows"
            });

            return await _genericApiClient.GetAsync<HttpEnvelope<VersionResponseModel>>(url);
            }
        }
}
