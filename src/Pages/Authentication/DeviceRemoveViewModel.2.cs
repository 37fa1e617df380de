/*
 * Backs the remove-this-device page. Loading fills UserId and Email from the repository's
 * logged-in users, and the No command publishes a page change back to Authentication. The Yes
 * command asks the user service to delete the device for UserId. On success or result code 19, it
 * deletes the local user record, logs users out, publishes the logout event and redirects by the
 * remaining user count; other failures only show the reply's message.
 */
using System.Windows.Input;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.ViewModels;
using Microsoft.Extensions.Logging;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Pages.Authentication;

    public class DeviceRemoveViewModel : ViewModelBase
    {
        private readonly IUserService _userService;
        private readonly IUserRepository _userRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _appLogger;
        /// <summary>
        /// With this result code the failure still triggers the full local cleanup and redirect,
        /// after showing the message for two seconds.
        /// </summary>
        private const int ZidNotExistErrorCode = 19;

    #region Commands

    private ICommand? _pageLoadCommand;
        private ICommand? _deviceDeleteNoCommand;
        private ICommand? _deviceDeleteYesCommand;
        #endregion

        #region Segoe Public Members
    public DeviceRemoveViewModel()
    {

    }
    public DeviceRemoveViewModel(IUserService userService, IEventAggregator eventAggregator,
        IUserRepository userRepository, ILoggerFactory logfactory)
    {
        Name = Resource.ResourceFile.Menu_RemoveThisDevice;
        _userService = userService;
        _eventAggregator = eventAggregator;
        _userRepository = userRepository;
        ImageSource = @"\Image\Remove_Device_Inactive.png";
        ActiveImageSource = @"\Image\Remove_Device_Active.png";
        WarningImageSource = @"\Image\Warning-Icon.png";
        SuccessImageSource = @"\Image\Vector.png";
        _appLogger = logfactory.CreateLogger(typeof(DeviceRemoveViewModel));
    }
        public ICommand PageLoadCommand
        {
            get
            {
                _pageLoadCommand ??= new AsyncRelayCommand(async () => await PageLoadingAsync());
                return _pageLoadCommand;
            }
        }

        public ICommand DeviceDeleteNoCommand
        {
            get
            {
                _deviceDeleteNoCommand ??= new RelayCommand(_ => { DeviceDeleteNoAsync(); });
                return _deviceDeleteNoCommand;
            }
        }

        public ICommand DeviceDeleteYesCommand
        {
            get
            {
                _deviceDeleteYesCommand ??= new AsyncRelayCommand(async () => await DeviceDeleteYesAsync());
                return _deviceDeleteYesCommand;
            }
        }
        #endregion

        #region Segoe Private Members

        private void DeviceDeleteNoAsync()
        {
            RaisePageRedirectPreviousEvent(GlobalVariables.SelectedUserDisplayText!);
        }

        /// <summary>
        /// Builds the greeting as "Hello " + email + ","; a null display text concatenates as
        /// empty, giving "Hello ,". The window is kept un-minimised on return.
        /// </summary>
        private void RaisePageRedirectPreviousEvent(string email)
        {
            var eventData = new PageReloadEventData
            {
                AppPage = AppPage.Authentication,
                UserId = UserId,
                IsLoggedIn = true,
                UserProfile = "Hello " + email + ",",
                DoMinimizeApp = false,
                OrgEmailTooltip = email,
                IsAppLatestVersion = IsAppLatestVersion,
                IsVersionPageSkip = true
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventData);
        }

        /// <summary>
        /// Connectivity is checked before any call; without it nothing changes.
        /// </summary>
        private async Task DeviceDeleteYesAsync()
        {
            var internetResult = await CheckInternet();
            if (!internetResult)
            {
                return;
            }
            try
            {
                ErrorMessage = string.Empty;
                SetBusyState(true);
                var DeviceDeleteFromDesktopResponse =
                    await _userService.DeviceDeleteFromDesktopAsync(UserId).ConfigureAwait(true);

                // Busy state is cleared before the local cleanup. The local user is removed before
                // the user count is read, so the redirect is chosen after the removal.
                if (DeviceDeleteFromDesktopResponse.IsSuccess)
                {
                    SetBusyState(false);
                    await RemoveUserAsync();
                    await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);
                    var count = await _userService.GetUsersCountAsync().ConfigureAwait(true);
                    RaiseLoginEvent();
                    RaisePageRedirectEvent(count);
                    return;
                }

                if (DeviceDeleteFromDesktopResponse.IsSuccess == false)
                {
                    if (DeviceDeleteFromDesktopResponse.ResultCode == ZidNotExistErrorCode)
                    {
                        SetBusyState(false);
                        await RemoveUserAsync();
                        ErrorMessage = DeviceDeleteFromDesktopResponse.ErrorMessage ?? "";
                        // The two-second delay keeps the reply's message visible before the form
                        // reset and redirect.
                        await Task.Delay(2000);
                        ResetForm();
                        await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);
                        var count = await _userService.GetUsersCountAsync().ConfigureAwait(true);
                        RaiseLoginEvent();
                        RaisePageRedirectEvent(count);
                        return;
                    }
                    ErrorMessage = DeviceDeleteFromDesktopResponse.ErrorMessage ?? "";
                    SetBusyState(false);
                    return;
                }
            }
            catch (Exception exception)
            {
                // Any exception, including one from the local removal, clears busy state and shows
                // the generic error rather than the exception text.
                SetBusyState(false);
                ErrorMessage = Resource.ResourceFile.Error_AnUnhandledErrorOccured;
                _appLogger.LogError(exception, exception.Message);
            }
        }

        private void RaiseLoginEvent()
        {
            _eventAggregator.GetEvent<UserLogoutEvent>().Publish(false);
        }

        /// <summary>
        /// Loads the user with tracking and passes that instance to RemoveUserAsync; a missing user
        /// is skipped without error.
        /// </summary>
        private async Task RemoveUserAsync()
        {
            var user = await _userRepository.GetUserByIdTrackingAsync(UserId).ConfigureAwait(true);
            if (user != null) await _userRepository.RemoveUserAsync(user).ConfigureAwait(true);

        }

        private void RaisePageRedirectEvent(int count)
        {
            var eventData = new PageReloadEventData
            {
                AppPage = count > 0 ? AppPage.UserSelection : AppPage.Splash,
                IsVersionPageSkip = true
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventData);
        }

        /// <summary>
        /// Each logged-in user overwrites UserId and Email, so the last one returned wins; with
        /// none, the previous values stay.
        /// </summary>
        private async Task PageLoadingAsync()
        {
            var logInUsers = await _userRepository.GetLoggedInUsersAsync().ConfigureAwait(true);
            foreach (var loggedInUser in logInUsers)
            {
                UserId = loggedInUser.Id;
                Email = loggedInUser.Email;
            }
        }
        #endregion
    }
