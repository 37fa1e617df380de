/*
 * Logs the user out when the page loads and sends the app back to the login page. The load command
 * runs one logout pass: it clears the stored auth code, stops the idle and max-session timers,
 * records the logout through the user service, then publishes a logout event and a page reload
 * event. A failure in that pass shows an error popup and logs the exception, and the busy state is
 * cleared at the end either way.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Solviren.App.Desktop.Pages.UserSession
{
    public class UserSessionViewModel : ViewModelBase
    {
        private readonly IUserService _userService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IApplicationIdleService _applicationIdleService;
        private readonly ILogger _logger;
        private ICommand _pageLoadCommand;
        public UserSessionViewModel() { }
        public UserSessionViewModel(IUserService userService, IEventAggregator eventAggregator, IApplicationIdleService applicationIdleService, ILogger<UserSessionViewModel> logger)
        {
            _userService = userService;
            _eventAggregator = eventAggregator;
            _logger = logger;
            _applicationIdleService = applicationIdleService;
                // Sets the icons and label this page shows in the menu to the logout ones.
                ImageSource = @"\Image\Logout-Icon.png";
                ActiveImageSource = @"\Image\active_logout.png";
                Name = ResourceFile.Menu_Logout;
            
        }
        public ICommand PageLoadCommand
        {
            get
            {
                // The command is created on first read and reused afterwards; ConfigureAwait(true)
                // resumes on the captured context, so properties such as ErrorMessage are set back
                // on the UI thread.
                return this._pageLoadCommand ?? (_pageLoadCommand = new AsyncRelayCommand(async () => await UserLogoutAsync().ConfigureAwait(true)));
            }
        }
        private async Task UserLogoutAsync()
        {
            SetBusyState(true);
            ErrorMessage = string.Empty;
            try
            {
                GlobalVariables.UrlParameterAuthCode = string.Empty;
                _applicationIdleService.LogoutIdleTimer();
                MaxSessionTimerStopEvent();
                ErrorMessage = string.Empty;
                // The logout is recorded only after the local state is cleared, so if this call
                // throws, the timers stay stopped and the auth code stays empty, but neither event
                // is published and the page does not change.
                await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);
                RaiseLoginEvent();
                // The logout event goes out before the redirect, and the reload targets the login
                // page with IsVersionPageSkip set.
                RaisePageRedirectEvent();
            }
            catch (Exception ex)
            {
                ShowPopup(ResourceFile.Error_AnUnhandledErrorOccuredPleaseTryAgain);
                _logger.LogError(ex, "Exception at Logout");
            }
            finally
            {
                SetBusyState(false);
            }
        }
        private void RaisePageRedirectEvent()
        {
            PageReloadEventData pageReloadEventData = new PageReloadEventData
            {
                AppPage = AppPage.Login,
                IsVersionPageSkip = true
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(pageReloadEventData);
        }
        private void RaiseLoginEvent()
        {
            _eventAggregator.GetEvent<UserLogoutEvent>().Publish(false);
        }
    }
}
