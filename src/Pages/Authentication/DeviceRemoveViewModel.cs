/*
 * Drives a confirmation page for removing this device. On page load, it takes the logged-in user's
 * id and email from the local repository, and that UserId is used by every later step. The No
 * command republishes the logged-in authentication page. The Yes command asks the user service to
 * delete the device on the server. On success, or when the server reports REQ_ZID_DOESNOT_EXIST,
 * it deletes the local user, updates logout status, publishes a logout event and then a page
 * reload chosen by the remaining user count.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.ViewModels;

namespace Solviren.App.Desktop.Pages.Authentication;

public class DeviceRemoveViewModel : ViewModelBase
{
    #region Private Members

    private readonly IUserService _userService;
    private readonly IUserRepository _userRepository;

    private readonly IEventAggregator _eventAggregator;

    private readonly ILogger _appLogger;

    /// <summary>
    /// Each command is built on its first get and cached, so later bindings get the same instance.
    /// </summary>
    private ICommand? _pageLoadCommand;
    private ICommand? _deviceDeleteNoCommand;
    private ICommand? _deviceDeleteYesCommand;

    #endregion Private Members

    #region Constructors

    /// <summary>
    /// A parameter-less Constructor required for XAML reference resolution
    /// </summary>
    public DeviceRemoveViewModel()
    {
    }

    /// <summary>
    ///  A Constructor will inject the important services
    /// </summary>
    /// <param name="userService"></param>
    /// <param name="eventAggregator"></param>
    /// <param name="userRepository"></param>
    /// <param name="logfactory"></param>
    public DeviceRemoveViewModel(IUserService? userService, IEventAggregator eventAggregator,
        IUserRepository userRepository, ILoggerFactory logfactory)
    {
        // Only this constructor sets the services, the logger, Name and the image paths; the
        // parameterless constructor leaves all of them unset.
        Name = ResourceFile.Menu_RemoveThisDevice;
        _userService = userService;
        _eventAggregator = eventAggregator;
        _userRepository = userRepository;
        ImageSource = "\\Image\\Remove_Device_Inactive.png";
        ActiveImageSource = "\\Image\\Remove_Device_Active.png";
        WarningImageSource = "\\Image\\Warning-Icon.png";
        SuccessImageSource = "\\Image\\Vector.png";
        _appLogger = logfactory.CreateLogger(typeof(DeviceRemoveViewModel));
    }

    #endregion Constructors

    #region Public Properties

    /// <summary>
    /// Provides the ICommand for loading the page
    /// </summary>
    public ICommand PageLoadCommand
    {
        get { return _pageLoadCommand ??= new AsyncRelayCommand(PageLoadCommandHandler); }
    }

    /// <summary>
    /// Provides the ICommand for No button
    /// </summary>
    public ICommand DeviceDeleteNoCommand
    {
        get
        {
            // The command parameter is ignored, so No always returns using the current
            // SelectedUserDisplayText.
            return _deviceDeleteNoCommand ??= new RelayCommand(parameter =>
                DeviceDeleteNoCommandHandler());
        }
    }

    /// <summary>
    /// Provides the ICommand for Yes button
    /// </summary>
    public ICommand DeviceDeleteYesCommand
    {
        get { return _deviceDeleteYesCommand ??= new AsyncRelayCommand(DeviceDeleteYesCommandHandler); }
    }

    #endregion Public Properties

    #region Private Properties

    /// <summary>
    /// Handles the No button
    /// </summary>
    private void DeviceDeleteNoCommandHandler()
    {
        PageLoadEvent(GlobalVariables.SelectedUserDisplayText);
    }

    #endregion Private Properties

    #region Private Method

    /// <summary>
    /// Handles the page load event
    /// </summary>
    /// <param name="userprofile"></param>
    private void PageLoadEvent(string userprofile)
    {
        // Returns to the authentication page as logged in, with the greeting built from the
        // display text: "X" gives "Hello X,". The version page is skipped and the app is not
        // minimized.
        var appPageData = new PageReloadEventData
        {
            AppPage = AppPage.Authentication, UserId = UserId, IsLoggedIn = true, UserProfile = $"Hello {userprofile},",
            DoMinimizeApp = false, OrgEmailTooltip = userprofile, IsAppLatestVersion = IsAppLatestVersion,
            IsVersionPageSkip = true
        };

        //Pub reload event

        _eventAggregator.GetEvent<PageReloadEvent>().Publish(appPageData);
    }

    /// <summary>
    /// Handles the page load command
    /// </summary>
    private async Task PageLoadCommandHandler()
    {
        await LoadLoggedInUserAsync();
    }

    /// <summary>
    /// Publishes the user logout event
    /// </summary>
    private void UserLogoutEvent()
    {
        _eventAggregator.GetEvent<UserLogoutEvent>().Publish(false);
    }

    /// <summary>
    /// While revoking device, on complete this method removes the local user
    /// </summary>
    /// <returns></returns>
    private async Task RemoveLocalUserAsync()
    {
        // If no user matches UserId, nothing is removed and no error is raised.
        var userEntity = await _userRepository.GetUserByIdTrackingAsync(UserId).ConfigureAwait(true);
        if (userEntity != null)
        {
            await _userRepository.RemoveUserAsync(userEntity).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Loads the logged in user
    /// </summary>
    /// <returns></returns>
    private async Task LoadLoggedInUserAsync()
    {
        #region User

        // If several users are returned, the loop keeps the last one's Id and Email. If none are
        // returned, UserId and Email keep their earlier values.
        var loggedInUsersAsync = await _userRepository.GetLoggedInUsersAsync().ConfigureAwait(true);

        foreach (var item in loggedInUsersAsync)
        {
            UserId = item.Id;
            Email = item.Email;
        }

        #endregion User
    }
    
    /// <summary>
    /// Handles the Yes button
    /// </summary>
    private async Task DeviceDeleteYesCommandHandler()
    {
        // Without a connection the handler returns before clearing the error message or setting
        // the busy state.
        var isInternetConnAvailable = await CheckInternet();

        if (!isInternetConnAvailable)
        {
            return;
        }

        try
        {
            //clean
            ErrorMessage = string.Empty;

            SetBusyState(true);

            // Deletes UserId's device on the server. IsSuccess and Code on the response choose
            // which branch runs below.
            var userRegistrationResponseDto =
                await _userService.DeviceDeleteFromDesktopAsync(UserId).ConfigureAwait(true);

            if (userRegistrationResponseDto.IsSuccess)
            {
                // The busy state is cleared before the local cleanup, so the remaining awaits run
                // with the form not busy.
                SetBusyState(false);

                await RemoveLocalUserAsync();

                await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);

                // The count is read after the local user is removed and logout status is updated,
                // and it then picks the page to show next.
                var usercount = await _userService.GetUsersCountAsync().ConfigureAwait(true);

                // The logout event is published before the page reload, so the navigation happens
                // after logout.
                UserLogoutEvent();

                RevokeDeviceLogoutEvent(usercount);
            }
            else if (!userRegistrationResponseDto.IsSuccess)
            {
                //REQ_ZID_DOESNOT_EXIST means zid doesnot exist in server
                if (userRegistrationResponseDto.Code == "REQ_ZID_DOESNOT_EXIST")
                {
                    // The server no longer knows this id, so the local user is removed anyway. The
                    // server message shows for two seconds before ResetForm, then the same logout
                    // steps as the success path run.
                    SetBusyState(false);
                    await RemoveLocalUserAsync();

                    ErrorMessage = userRegistrationResponseDto.ErrorMessage ?? "";
                    await Task.Delay(2000);
                    ResetForm();

                    await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);

                    var usercount = await _userService.GetUsersCountAsync().ConfigureAwait(true);

                    UserLogoutEvent();

                    RevokeDeviceLogoutEvent(usercount);
                    // Returning here keeps the general failure handling below from running.
                    return;
                }

                // Any other failure keeps the local user and login state, and shows the server
                // message, or an empty string when it is null.
                ErrorMessage = userRegistrationResponseDto.ErrorMessage ?? "";
                SetBusyState(false);
            }
        }
        catch (Exception exception)
        {
            // Any exception from the awaits above ends here with a generic message. Steps already
            // done, such as a server-side delete, are not undone.
            SetBusyState(false);
            ErrorMessage = ResourceFile.Error_AnUnhandledErrorOccured;
            _appLogger.LogError(exception, exception.Message);
        }
    }

    /// <summary>
    /// Publush Event to the revock logout,.
    /// </summary>
    /// <param name="usercount"></param>
    private void RevokeDeviceLogoutEvent(int usercount)
    {
        // A count above zero opens AddUserRegistration; zero, for example after removing the only
        // user, opens UserRegistration. In both cases the version page is skipped.
        var appPageData = new PageReloadEventData
        {
            AppPage = usercount > 0 ? AppPage.AddUserRegistration : AppPage.UserRegistration, IsVersionPageSkip = true
        };

        _eventAggregator.GetEvent<PageReloadEvent>().Publish(appPageData);
    }

    #endregion Private Method
}
