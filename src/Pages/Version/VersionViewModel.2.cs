/*
 * Backs the version notice page: it shows the running product version and lets the user choose to
 * be reminded later. That command first checks for an internet connection. With a connection, it
 * asks the user service how many users exist, publishes a logout event, and then publishes a page
 * reload that leads to pin entry if any user exists or to login otherwise. Errors from the service
 * are only logged.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.ViewModels;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Solviren.App.Desktop.Pages.Version
{
    public class VersionViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger;
        private readonly IUserService _userService;
        private ICommand _remindmeLaterCommand;
        public VersionViewModel()
        {
        }
        public ICommand RemindmeLaterCommand
        {
            get
            {
                return this._remindmeLaterCommand ?? (_remindmeLaterCommand = new AsyncRelayCommand(async () => await RemindmeLaterAsync().ConfigureAwait(true)));
            }
        }
        public VersionViewModel(IEventAggregator eventAggregator, IUserService userService, ILogger<VersionViewModel> logger)
        {
            _eventAggregator = eventAggregator;
            _userService = userService;
            _logger = logger;
            MinVersionImageSource = "\\Image\\MinVersion.png";
            LatestVersionImageSource = "\\Image\\LatestVersion.png";
            // AppVersion is the ProductVersion of the executing assembly's file, and
            // AppVersionView puts the BuildEnvironment app setting and a space before it; a
            // missing setting concatenates as empty, leaving just a leading space.
            AppVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
            AppVersionView = ConfigurationManager.AppSettings["BuildEnvironment"] + " " + AppVersion;
        }
        public async Task RemindmeLaterAsync()
        {
            bool hasInternet = await CheckInternet();
            // Without internet the method returns with no message and no change of page.
            if (hasInternet)
            {
                ErrorMessage = string.Empty;
                try
                {
                    int UsersCount = await _userService.GetUsersCountAsync().ConfigureAwait(true);
                    RaiseLoginEvent();
                    RaisePageRedirectEvent(UsersCount);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Exception at version check");
                }
                finally
                {
                    SetBusyState(false);
                }
            }
        }
        private void RaisePageRedirectEvent(int count)
        {
            PageReloadEventData pageReloadEventData = new PageReloadEventData
            {
                AppPage = (count > 0) ? AppPage.PinEntry : AppPage.Login,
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
