/*
 * Shows the running app's version and handles "remind me later". The version is read from the
 * executing assembly's product version, and the display string is prefixed with the
 * BuildEnvironment app setting. Remind-me-later first requires a connection. It then fetches the
 * user count, publishes a logout event, and requests a reload. The reload goes to login when users
 * exist and to registration otherwise. Failures are only logged.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.ViewModels;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;

namespace Solviren.App.Desktop.Pages.Version
{
    public class VersionViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserService _userService;
        private readonly ILogger<VersionViewModel> _logger;

        public VersionViewModel()
        {
            
        }
        public VersionViewModel(IEventAggregator eventAggregator, IUserService userService, ILogger<VersionViewModel> logger)
        {
            _eventAggregator = eventAggregator;
            _userService = userService;
            _logger = logger;
            MinVersionImageSource = "\\Image\\MinVersion.png";
            LatestVersionImageSource = "\\Image\\LatestVersion.png";
            AppVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
            // If BuildEnvironment is absent, the indexer yields null, which concatenates as empty.
            // For example, a version of 1.2.3 would then display as " 1.2.3", with a leading
            // space.
            AppVersionView = ConfigurationManager.AppSettings["BuildEnvironment"] + " " + AppVersion;
        }

        private System.Windows.Input.ICommand? _remindmeLaterCommand;
        public System.Windows.Input.ICommand RemindmeLaterCommand => 
            _remindmeLaterCommand ??= new AsyncRelayCommand(RemindmeLaterAsync);

        public async Task RemindmeLaterAsync()
        {
            // With no connection, the method returns before clearing ErrorMessage or reaching the
            // finally block, so the busy state is left unchanged.
            if (!await CheckInternet().ConfigureAwait(true))
                return;

            ErrorMessage = string.Empty;
            try
            {
                var usersCount = await _userService.GetUsersCountAsync().ConfigureAwait(true);
                PublishUserLogoutEvent();
                // The logout event is published before the reload request, and both happen only
                // once the count has been fetched.
                ReloadPage(usersCount);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception at version check");
            }
            finally
            {
                // Runs whether or not the count lookup or the publishing throws.
                SetBusyState(false);
            }
        }
        private void ReloadPage(int usersCount)
        {
            // A count of 0 reloads to Registration, while a count of 3 (or any positive value)
            // reloads to Login. The version page is flagged to be skipped in both cases.
            var eventData = new PageReloadEventData
            {
                AppPage = usersCount > 0 ? AppPage.Login : AppPage.Registration,
                IsVersionPageSkip = true
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventData);
        }

        private void PublishUserLogoutEvent()
        {
            _eventAggregator.GetEvent<UserLogoutEvent>().Publish(false);
        }
    }
}
