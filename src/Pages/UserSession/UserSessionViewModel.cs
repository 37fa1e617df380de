/*
 * Logs the current user out when the page's load command runs. It clears the URL auth code, stops
 * the idle and max-session timers, records the logout through the user service, and then publishes
 * a logout event and a reload request that sends the app to the login page. If any step throws, a
 * generic error popup is shown and the exception is logged. The busy state is cleared in every
 * case.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.ViewModels;

namespace Solviren.App.Desktop.Pages.UserSession
{
    public class UserSessionViewModel : ViewModelBase
    {
        private readonly IUserService _userService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IApplicationIdleService _applicationIdleService;
        private readonly ILogger<UserSessionViewModel> _logger;

        public UserSessionViewModel()
        {
            
        }
        public UserSessionViewModel(IUserService userService, IEventAggregator eventAggregator, IApplicationIdleService applicationIdleService, ILogger<UserSessionViewModel> logger)
        {
            _userService = userService;
            _eventAggregator = eventAggregator;
            _logger=logger;
            _applicationIdleService = applicationIdleService;

            ImageSource = "\\Image\\Logout-Icon.png";
            ActiveImageSource= "\\Image\\active_logout.png";
            Name = ResourceFile.Menu_Logout;
        }


        private System.Windows.Input.ICommand? _pageLoadCommand;
        /// <summary>
        /// The command is built on first access and then reused for every later access.
        /// </summary>
        public System.Windows.Input.ICommand PageLoadCommand =>
            _pageLoadCommand ??= new AsyncRelayCommand(PageLoadAsync);

        private async Task PageLoadAsync()
        {
            SetBusyState(true);
            ErrorMessage = string.Empty;
            try
            {
                GlobalVariables.UrlParameterAuthCode = string.Empty;
                _applicationIdleService.LogoutIdleTimer();
                MaxSessionTimerStopEvent();

                ErrorMessage = string.Empty;
                // ConfigureAwait(true) resumes on the captured context, so the event publishing
                // and property updates that follow run on the UI thread.
                await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);
                // These events are raised only after the service call succeeds. If it throws,
                // neither event is published and the user stays on this page with the popup.
                PublishUserLogoutEvent();
                ReloadPage();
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
        private void ReloadPage()
        {
            // Targets the login page and sets IsVersionPageSkip to true.
            var eventData = new PageReloadEventData
            {
                AppPage = AppPage.Login,
                IsVersionPageSkip = true
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventData);
        }

        private void PublishUserLogoutEvent()
        {
            // The logout event carries false as its payload.
            _eventAggregator.GetEvent<UserLogoutEvent>().Publish(false);
        }
    }
}
