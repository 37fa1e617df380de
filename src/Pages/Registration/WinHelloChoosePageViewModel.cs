/*
 * Registers Windows Hello for the Email and ActivationCode held by the view model. WinHelloCommand
 * checks Hello support, asks KeyCredentialManager to create a key named after the email, converts
 * its public key to Base64 and sends it in a registration request to IUserService. On success it
 * writes an audit entry and shows a toaster, and the base class's TimerStopEvent then publishes a
 * PageReloadEvent for the login page. SaveasPasscodeCommand instead publishes an event that opens
 * the registration confirm page as a sub page.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.Security.Credentials;
using Windows.Security.Cryptography;

namespace Solviren.App.Desktop.Pages.Registration
{
    public class WinHelloChoosePageViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserService _userService;
        private readonly IAuditLogService _auditLogService;
        private readonly ILogger _appLogger;
        /// <summary>
        /// Leaves every injected field null and sets no name or images.
        /// </summary>
        public WinHelloChoosePageViewModel() { }
        public WinHelloChoosePageViewModel(ILoggerFactory logfactory, IAuditLogService auditLogService, IUserService userService, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _userService = userService;
            _auditLogService = auditLogService;
            // The logger category is the type name of this view model.
            _appLogger = logfactory.CreateLogger(typeof(WinHelloChoosePageViewModel));
            Name = ResourceFile.Menu_UserRegistration;
            ImageSource = "\\Image\\Registration-Icon.png";
            ActiveImageSource = "\\Image\\active_registration.png";
            WarningImageSource = "\\Image\\Warning-Icon.png";
            SuccessImageSource = "\\Image\\Vector.png";
            MinVersionImageSource = "\\Image\\MinVersion.png";
            LatestVersionImageSource = "\\Image\\LatestVersion.png";
        }
        private ICommand _windHelloCommand;
        public ICommand WinHelloCommand
        {
            get
            {
                if (_windHelloCommand == null)
                {
                    // Created once on first read; ConfigureAwait(true) resumes on the UI context,
                    // so the property updates that follow run on the UI thread.
                    _windHelloCommand = new AsyncRelayCommand(async () => { await WindHelloCommandAsync().ConfigureAwait(true); });
                }
                return _windHelloCommand;
            }
        }
        private async Task WindHelloCommandAsync()
        {
            try
            {
                // Set before the first await and cleared in finally, so it resets on early returns
                // and exceptions alike.
                WindowsHello.IsInProgress = true;
                SetBusyState(true);
                var isHelloSupported = await KeyCredentialManager.IsSupportedAsync();
                if (!isHelloSupported)
                {
                    ErrorMessage = ResourceFile.Error_Passkey_doesnotsupport;
                    SetBusyState(false);
                    return;
                }

                // ReplaceExisting overwrites any earlier key stored under this email instead of
                // failing; the user is prompted by Windows.
                var result = await KeyCredentialManager.RequestCreateAsync(Email, KeyCredentialCreationOption.ReplaceExisting);

                if (result.Status != KeyCredentialStatus.Success)
                {
                    // UserCanceled and NotFound get their own messages, and every other
                    // non-success status gets the generic failure text.
                    ErrorMessage = result.Status switch
                    {
                        KeyCredentialStatus.UserCanceled => ResourceFile.Error_Passkey_RegistrationCancel,
                        KeyCredentialStatus.NotFound => ResourceFile.Error_Passkey_removed,
                        _ => ResourceFile.PasskeyregistrationfailedPleasetry
                    };
                    SetBusyState(false);
                    return;
                }

                var keyCredential = result.Credential;
                var publicKey = keyCredential.RetrievePublicKey();
                // The raw key bytes become Base64, which is four characters for each three bytes;
                // 270 bytes, for example, give 360 characters.
                CryptographicBuffer.CopyToByteArray(publicKey, out byte[] publicKeyBytes);

                var base64PublicKey = Convert.ToBase64String(publicKeyBytes);
                // Any exception up to and including registration ends in the catch, which clears
                // busy state, re-enables the submit button, shows a generic error and logs only
                // the exception message.
                await RegisterWinHelloAsync(base64PublicKey).ConfigureAwait(true);
            }
            catch (Exception ex) { SetBusyState(false); IsWinhelloSubmitButtonEnabled = true; ErrorMessage = ResourceFile.Error_AnUnhandledErrorOccured; _appLogger.LogError("Error at Winhello: {Message}", ex.Message); }
            finally
            {
                WindowsHello.IsInProgress = false;
            }
        }
        /// <summary>
        /// Builds the request with Email as both user name and email and an empty password, so the
        /// Hello public key is the only credential sent.
        /// </summary>
        private async Task RegisterWinHelloAsync(string base64PublicKey)
        {
            // This stays disabled until a failure below, or LoadLoginPage after the toaster
            // timer, re-enables it.
            IsWinhelloSubmitButtonEnabled = false;
            var userToRegister = new UserRegistrationRequest();
            userToRegister.UserName = Email;
            userToRegister.Password = string.Empty;
            userToRegister.Email = Email;
            userToRegister.ActivationCode = ActivationCode;
            userToRegister.PublickeyWinhello = base64PublicKey;
            UserRegistrationResponseDto userRegistration = await _userService.UserRegistrationWinHelloAsync(userToRegister).ConfigureAwait(true);

            // On failure the service's own message is shown and the button is re-enabled so the
            // user can retry.
            if (!userRegistration.IsSuccess)
            {
                ErrorMessage = userRegistration.ErrorMessage;
                IsWinhelloSubmitButtonEnabled = true;
                SetBusyState(false);
                return;
            }

            SetBusyState(false);
            // The audit entry is attributed to the user name returned by the service, not to the
            // request's email.
            _auditLogService.AddAuditLog(Services.Enums.Action.UserRegistration, string.Format(ResourceFile.Message_SuccessfullyRegistered, userToRegister.Email), Status.Success, userRegistration.UserName);
            IsErrorMessageVisible = false;
            ToasterMessage = string.Format(ResourceFile.Message_SuccessfullyRegistered, userToRegister.Email);
            // Navigation is not done here; it happens in TimerStopEvent once the toaster timer
            // stops.
            SetToasterTimer();
        }
        protected override void TimerStopEvent()
        {
            base.TimerStopEvent();
            // The base handling runs first, then the button is re-enabled and the login page is
            // requested.
            LoadLoginPage();
        }

        private void LoadLoginPage()
        {
            IsWinhelloSubmitButtonEnabled = true;
            var pageReloadEventData = new PageReloadEventData
            {
                AppPage = AppPage.Login,
                IsVersionPageSkip = true
            };
            // IsVersionPageSkip is set so the reload goes straight to Login.
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(pageReloadEventData);
        }

        #region Save As Passcode
        private ICommand _saveasPasscodeCommand;
        public ICommand SaveasPasscodeCommand
        {
            get
            {
                if (_saveasPasscodeCommand == null)
                {
                    // A synchronous RelayCommand, since the handler only publishes an event.
                    _saveasPasscodeCommand = new RelayCommand(SaveasPasscodeCommandExecute);
                }

                return _saveasPasscodeCommand;
            }
        }
        private void SaveasPasscodeCommandExecute()
        {
            LoadConfirmPasscodePage();
        }

        private void LoadConfirmPasscodePage()
        {
            // The event carries the trimmed email and the activation code, and IsSubPage marks the
            // confirm page as a sub page.
            var pageReloadEventData = new PageReloadEventData
            {
                Email = Email.Trim(),
                ActiveCode = ActivationCode,
                AppPage = AppPage.RegistrationConfirm,
                IsSubPage = true,
                IsVersionPageSkip = true
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(pageReloadEventData);
        }
        #endregion
    }
}
