/*
 * View model for the prompt that asks whether to overwrite a registration. "No" publishes a reload
 * of the registration page with the current IsAppLatestVersion. "Yes" checks the connection, loads
 * the user by UserId, removes that user if one is found, then publishes a redirect that carries
 * the trimmed email and activation code. The redirect goes to the ConfirmPin page on dedicated
 * devices and to the login page on all others. Any failure during the load or removal is logged
 * and shown as the generic error, and the page does not change.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.ViewModels;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Solviren.App.Desktop.Pages.Registration
{
    /// <summary>
    /// OverWriteRegistrationViewModel view model.
    /// </summary>
    public class OverWriteRegistrationViewModel : ViewModelBase
    {
        private readonly IUserRepository _userRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _appLogger;

        private ICommand _overwriteNoCommand;
        private ICommand _overwriteYesCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="OverWriteRegistrationViewModel"/> class.
        /// Needed for design time usage.
        /// </summary>
        public OverWriteRegistrationViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OverWriteRegistrationViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">Event aggregator or global event class.</param>
        /// <param name="userRepository">User repository.</param>
        /// <param name="logfactory">Log factory.</param>
        public OverWriteRegistrationViewModel(IEventAggregator eventAggregator, IUserRepository userRepository, ILoggerFactory logfactory)
        {
            Name = ResourceFile.Menu_UserRegistration;
            _eventAggregator = eventAggregator;
            _userRepository = userRepository;
            ImageSource = "\\Image\\Registration-Icon.png";
            ActiveImageSource = "\\Image\\active_registration.png";
            WarningImageSource = "\\Image\\Warning-Icon.png";
            SuccessImageSource = "\\Image\\Vector.png";
            MinVersionImageSource = "\\Image\\MinVersion.png";
            LatestVersionImageSource = "\\Image\\LatestVersion.png";
            // The logger is created from the factory under this type's name, not injected as a
            // typed logger.
            _appLogger = logfactory.CreateLogger(typeof(OverWriteRegistrationViewModel));
        }

        public ICommand OverwriteNoCommand
        {
            get
            {
                if (_overwriteNoCommand == null)
                {
                    // A plain RelayCommand: OverwriteNoAsync returns void and runs synchronously
                    // despite its name.
                    _overwriteNoCommand = new RelayCommand(x => OverwriteNoAsync());
                }

                return _overwriteNoCommand;
            }
        }

        public ICommand OverwriteYesCommand
        {
            get
            {
                if (_overwriteYesCommand == null)
                {
                    _overwriteYesCommand = new AsyncRelayCommand(async () => await OverwriteYesAsync());
                }

                return _overwriteYesCommand;
            }
        }

        /// <summary>
        /// Method to return to the registration page.
        /// </summary>
        private void OverwriteNoAsync()
        {
            RaisePageRedirectPreviousEvent();
        }

        /// <summary>
        /// Method to Raise Event to Page Redirect.
        /// </summary>
        private void RaisePageRedirectPreviousEvent()
        {
            // IsVersionPageSkip is set to true, and IsAppLatestVersion is passed back so the
            // registration page keeps the version state.
            var pageReloadEventData = new PageReloadEventData
            {
                AppPage = AppPage.Registration,
                IsAppLatestVersion = IsAppLatestVersion,
                IsVersionPageSkip = true,
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(pageReloadEventData);
        }

        private async Task OverwriteYesAsync()
        {
            // Offline, the prompt stays open with no change and no message from this method.
            bool connectionStatus = await CheckInternet();
            if (!connectionStatus)
            {
                return;
            }

            try
            {
                ErrorMessage = string.Empty;

                // Loads the user with tracking, which RemoveUserAsync then uses for the removal.
                var user = await _userRepository.GetUserByIdTrackingAsync(UserId).ConfigureAwait(true);
                if (user != null)
                {
                    // With no matching user, nothing is removed and the flow still moves on to the
                    // redirect.
                    await _userRepository.RemoveUserAsync(user).ConfigureAwait(true);
                }

                RaisePageRedirectEvent();
            }
            catch (System.Exception ex)
            {
                // The redirect is skipped on error, so the user stays on the prompt with the
                // generic message, and the exception is logged with an empty text.
                SetBusyState(false);
                ErrorMessage = ResourceFile.Error_AnUnhandledErrorOccured;
                _appLogger.LogError(ex, string.Empty);
            }
        }

        private void RaisePageRedirectEvent()
        {
            // The page depends on the device type: ConfirmPin when it equals
            // ResourceFile.Dedicated, Login otherwise.
            var appPage = DeviceHelper.GetDeviceType() == ResourceFile.Dedicated ? AppPage.ConfirmPin : AppPage.Login;
            var pageReloadEventData = new PageReloadEventData
            {
                Email = Email.Trim(),
                ActiveCode = ActivationCode,
                AppPage = appPage,
                IsSubPage = true,
                IsVersionPageSkip = true,
            };

            // IsSubPage and IsVersionPageSkip are both set to true for the target page.
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(pageReloadEventData);
        }

        /// <summary>
        /// Reset all controls.
        /// </summary>
        public override void ResetForm()
        {
        }
    }
}
