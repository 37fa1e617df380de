/*
 * Lets the user finish registration for Email and ActivationCode in one of two ways: create a
 * Windows Hello key credential and register its public key, or continue to a passcode confirmation
 * page. The Windows Hello path checks device support and asks the system to create a credential
 * named by Email, replacing any existing one. It then exports the credential's public key as
 * Base64 and sends it to the user service. A successful registration writes an audit entry and
 * shows a toaster; when the toaster timer stops, TimerStopEvent publishes a reload to the login
 * page. The WindowsHello.IsInProgress flag stays raised for the whole Windows Hello attempt.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.Services.Service;
using Solviren.App.Desktop.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.Security.Authentication.Web;
using Windows.Security.Credentials;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace Solviren.App.Desktop.Pages.Registration
{
    public class WinHelloChoosePageViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserService _userService;
        private readonly IAuditLogService _auditLogService;
        private readonly ILogger _appLogger;
        private ICommand? _windHelloCommand;
        private ICommand? _saveasPasscodeCommand;

        public WinHelloChoosePageViewModel() { }
        public WinHelloChoosePageViewModel(ILoggerFactory logfactory, IAuditLogService auditLogService, IUserService userService, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _userService = userService;
            _auditLogService = auditLogService;
            _appLogger = logfactory.CreateLogger(typeof(WinHelloChoosePageViewModel));
            Name = Resource.ResourceFile.Menu_UserRegistration;
            ImageSource = "\\Image\\Registration-Icon.png";
            ActiveImageSource = "\\Image\\active_registration.png";
            WarningImageSource = "\\Image\\Warning-Icon.png";
            SuccessImageSource = "\\Image\\Vector.png";
            MinVersionImageSource = "\\Image\\MinVersion.png";
            LatestVersionImageSource = "\\Image\\LatestVersion.png";
        }

        public ICommand WinHelloCommand
        {
            get
            {
                // The command is built on first access and cached, so bindings always get the same
                // instance.
                _windHelloCommand ??= new AsyncRelayCommand(() => ChooseWinHelloAsync());
                return _windHelloCommand;
            }
        }
        private async Task ChooseWinHelloAsync()
        {
            // The flag is raised before any await and lowered in finally, so it is cleared after
            // early returns and exceptions too.
            Services.Enums.WindowsHello.IsInProgress = true;
            try
            {
                SetBusyState(true);
                // Without Windows Hello support the method stops with an error before any
                // credential prompt appears.
                var IsSupported = await KeyCredentialManager.IsSupportedAsync();
                if (!IsSupported)
                {
                    ErrorMessage = Resource.ResourceFile.Error_Passkey_doesnotsupport;
                    SetBusyState(false);
                    return;
                }
                // ReplaceExisting overwrites a credential already stored under the same name
                // instead of failing.
                var createResult = await KeyCredentialManager.RequestCreateAsync(Email, KeyCredentialCreationOption.ReplaceExisting);
                if (createResult.Status != KeyCredentialStatus.Success)
                {
                    // User cancellation and NotFound each get their own resource message; any
                    // other non-success status gets a generic retry message.
                    switch (createResult.Status)
                    {
                        case KeyCredentialStatus.UserCanceled:
                            ErrorMessage = Resource.ResourceFile.Error_Passkey_RegistrationCancel;
                            break;
                        case KeyCredentialStatus.NotFound:
                            ErrorMessage = Resource.ResourceFile.Error_Passkey_removed;
                            break;
                        default:
                            ErrorMessage = "Passkey registration was failed. Please try again";
                            break;
                    }
                    SetBusyState(false);
                    return;
                }
                // The public key is exported in its default format, copied to a byte array and
                // Base64-encoded for the registration request.
                var winHelloPublicKey = createResult.Credential.RetrievePublicKey();
                CryptographicBuffer.CopyToByteArray(winHelloPublicKey, out var publicKeyBytes);
                var pbkey = Convert.ToBase64String(publicKeyBytes);
                await RegistrationWinhelloAsync(pbkey);
            }
            catch (Exception ex)
            {
                SetBusyState(false);
                ErrorMessage = Resource.ResourceFile.Error_AnUnhandledErrorOccured;
                // Only the exception message is logged, not the exception object with its stack
                // trace.
                _appLogger.LogError("Error at Winhello: {Message}", ex.Message);
            }
            finally
            {
                Services.Enums.WindowsHello.IsInProgress = false;
            }

        }
        /// <summary>
        /// The request uses Email as both user name and email, an empty password and the Base64
        /// key. On failure only the service message is shown. On success the audit entry is written
        /// under the user name returned by the service.
        /// </summary>
        private async Task RegistrationWinhelloAsync(string publicKeyBytes)
        {
            var model = new UserRegistrationRequest
            {
                UserName = Email,
                Password = string.Empty,
                Email = Email,
                ActivationCode = ActivationCode,
                PublickeyWinhello = publicKeyBytes,
            };
            var response = await _userService.UserRegistrationWinHelloAsync(model).ConfigureAwait(true);
            if (!response.IsSuccess)
            {
                ErrorMessage = response.ErrorMessage;
                SetBusyState(false);
                return;
            }
            SetBusyState(false);
            SaveAuditLog(Resource.ResourceFile.Message_SuccessfullyRegistered, Status.Success, response.UserName!);
            IsErrorMessageVisible = false;
            // The success resource is formatted with the email; joining a single string returns it
            // unchanged.
            ToasterMessage = string.Join(" ", $"{string.Format(Resource.ResourceFile.Message_SuccessfullyRegistered, model.Email)}");
            // The redirect to login happens later, when the toaster timer stops and TimerStopEvent
            // runs.
            SetToasterTimer();
        }
        /// <summary>
        /// The base stop behaviour runs first, then the login redirect is published.
        /// </summary>
        protected override void TimerStopEvent()
        {
            base.TimerStopEvent();
            RaisePageRedirectEvent();
        }

        private void RaisePageRedirectEvent()
        {
            var eventData = new PageReloadEventData
            {
                AppPage = AppPage.Login,
                IsVersionPageSkip = true
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventData);
        }
        private void SaveAuditLog(string info, Status status, string createdBy)
        {
            // The entry is recorded as a UserRegistration action, with the status stored as the
            // enum name.
            var auditLogDto = new AuditLogDto
            {
                Action = Services.Enums.Action.UserRegistration.ToString(),
                CreatedBy = createdBy,
                Info = info,
                Status = status.ToString()
            };
            _auditLogService.AddAuditLog(auditLogDto);
        }

        public ICommand? SaveasPasscodeCommand
        {
            get
            {
                _saveasPasscodeCommand ??= new RelayCommand(() => ChooseSaveasPasscode());
                return _saveasPasscodeCommand;
            }
        }

        /// <summary>
        /// This path skips Windows Hello and hands the trimmed Email and the activation code to the
        /// registration confirmation page as a sub-page. Email must not be null, or Trim throws.
        /// </summary>
        private void ChooseSaveasPasscode()
        {
            var eventData = new PageReloadEventData
            {
                Email = Email.Trim(),
                ActiveCode =ActivationCode,
                AppPage = AppPage.RegistrationConfirm,
                IsSubPage = true,
                IsVersionPageSkip = true
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventData);
        }
    }
}
