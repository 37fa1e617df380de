/*
 * Backs the overwrite-registration prompt with two commands. No publishes a PageReloadEvent back
 * to the Registration page, carrying IsAppLatestVersion and the version-page skip flag. Yes first
 * awaits CheckInternet, then removes the user stored under UserId if one exists. It then publishes
 * a PageReloadEvent carrying the trimmed Email and ActivationCode to a page chosen by device type.
 * Failures in the Yes path clear the busy state, show a generic error and are logged.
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
    public class OverWriteRegistrationViewModel : ViewModelBase
    {
        private readonly IUserRepository _userRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly Microsoft.Extensions.Logging.ILogger _appLogger;
        private ICommand _overwriteNoCommand;
        private ICommand _overwriteYesCommand;
        #region Ctor
        /// <summary>
        /// Leaves the aggregator, repository and logger unset; only the other constructor supplies
        /// them.
        /// </summary>
        public OverWriteRegistrationViewModel() { }
        public OverWriteRegistrationViewModel(IEventAggregator eventAggregator, IUserRepository userRepository, ILoggerFactory logfactory)
        {
            Name = ResourceFile.Menu_UserRegistration;
            _eventAggregator = eventAggregator;
            _userRepository = userRepository;

            ImageSource = @"\Image\Registration-Icon.png";
            ActiveImageSource = @"\Image\active_registration.png";
            WarningImageSource = @"\Image\Warning-Icon.png";
            SuccessImageSource = @"\Image\Vector.png";
            MinVersionImageSource = @"\Image\MinVersion.png";
            LatestVersionImageSource = @"\Image\LatestVersion.png";

            _appLogger = logfactory.CreateLogger(typeof(OverWriteRegistrationViewModel));
        }
        #endregion
        #region Public Bindable Properties

        public ICommand OverwriteNoCommand
        {
            get
            {
                // Built on first access and cached, so bindings share one command instance.
                return _overwriteNoCommand = _overwriteNoCommand ?? new RelayCommand(OnOverwriteNo);
            }

        }        
        public ICommand OverwriteYesCommand
        {
            get
            {
                return _overwriteYesCommand = _overwriteYesCommand ?? new AsyncRelayCommand(OnOverwriteYesAsync);
            }
                
        }

        private void OnOverwriteNo(object obj)
        {
            OnOverwriteNo();
        }
        private async Task OnOverwriteYesAsync()
        {
            await OverwriteYesAsync();
        }
        #endregion

        #region Public Methods

        private void OnOverwriteNo()
        {
            OverwriteNo();
        }

        private void OverwriteNo()
        {
            var eventData = new PageReloadEventData
            {
                AppPage = AppPage.Registration,
                IsAppLatestVersion = IsAppLatestVersion
            };
            // No and Yes both set this flag on their reload events.
            eventData.IsVersionPageSkip = true;
           
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventData);
        }

        private async Task OverwriteYesAsync()
        {
            // When CheckInternet returns false the command ends silently, with no removal, no
            // message and no navigation.
            if (await CheckInternet())
            {
                try
                {
                    ErrorMessage = string.Empty;
                    // ConfigureAwait(true) resumes on the captured UI context, so later property
                    // updates and publishing stay on it.
                    var existingUser = await _userRepository.GetUserByIdTrackingAsync(UserId).ConfigureAwait(true);
                    // An absent user is not an error; navigation still follows either way.
                    if (existingUser is not null)
                        await _userRepository.RemoveUserAsync(existingUser).ConfigureAwait(true);

                    // Reached only after removal succeeds; a throw skips navigation and keeps this
                    // page shown.
                    NavigateToNextpage();
                }
                catch (System.Exception e)
                {
                    // Only the failure path resets the busy state here.
                    SetBusyState(isBusy: false);
                    ErrorMessage = ResourceFile.Error_AnUnhandledErrorOccured;
                    _appLogger.LogError(e, string.Empty);
                }
            }
        }

        private void NavigateToNextpage()
        {
            // Example: when GetDeviceType returns the same string as ResourceFile.Dedicated the
            // next page is SelectBarcodeScanner; any other value gives Login.
            var pageType = DeviceHelper.GetDeviceType() == ResourceFile.Dedicated ? AppPage.SelectBarcodeScanner :AppPage.Login;

            var eventData = new PageReloadEventData
            {
                Email = Email.Trim(),
                ActiveCode = ActivationCode,
                AppPage = pageType
            };
            // Unlike the No path, this event also marks the target as a sub-page.
            eventData.IsSubPage = true;
            eventData.IsVersionPageSkip = true;
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventData);
        }
        #endregion

        public override void ResetForm()
        {
        }
    }
}
