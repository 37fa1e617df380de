using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Pages.Authentication;
using Solviren.App.Desktop.Pages.FAQ;
using Solviren.App.Desktop.Pages.Login;
using Solviren.App.Desktop.Pages.Registration;
using Solviren.App.Desktop.Pages.UserSession;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.ViewModels;

namespace Solviren.App.Desktop.Services;

/// <summary>
/// Start-up and page changes. Page view models come from the container; a page that is in the menu
/// is reused, so what navigation put on it stays when it is chosen from the menu again.
/// </summary>
public class CoreService : ICoreService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IUserService _userService;
    private readonly IAuthHistoryLogService _authHistoryLogService;
    private readonly IValidationService _validationService;
    private readonly ILogger<CoreService> _logger;
    private AppVersionState _appVersionState = AppVersionState.UpToDate;

    public CoreService(IServiceProvider serviceProvider, IUserService userService, IAuthHistoryLogService authHistoryLogService, IValidationService validationService, ILogger<CoreService> logger)
    {
        _serviceProvider = serviceProvider;
        _userService = userService;
        _authHistoryLogService = authHistoryLogService;
        _validationService = validationService;
        _logger = logger;
    }

    /// <summary>
    /// Reads the version range and the desktop config from the server, removes users inactive for
    /// DesktopUserInActivityThreshold days, then shows Version below the minimum version, else
    /// Login when users exist, else Registration.
    /// </summary>
    public async Task<AppDto> InitializeAppAsync()
    {
        try
        {
            var version = await _validationService.HandleAppVersionAsync().ConfigureAwait(true);
            _appVersionState = ViewModelBase.GetAppVersionState(version.Version);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error at version check on start");
        }

        try
        {
            var config = await _userService.GetConfigValuesAsync().ConfigureAwait(true);
            var desktopConfig = config?.DesktopConfig;
            if (desktopConfig != null)
            {
                GlobalVariables.UserLoginFailed = desktopConfig.MaxLoginAttempts;
                GlobalVariables.UserLockoutMinutes = desktopConfig.LockoutDurationMinutes;
                GlobalVariables.LockoutAfterSoftLock = desktopConfig.MaxRemoveAccountLoginAttempts;
                GlobalVariables.DesktopIdleSession = desktopConfig.DesktopIdleSession;
                GlobalVariables.DesktopMaxSession = desktopConfig.DesktopMaxSession;
                GlobalVariables.DesktopUserInActivityThreshold = desktopConfig.DesktopUserInActivityThreshold;
                GlobalVariables.DesktopAppScreenShareDisabled = desktopConfig.DesktopAppScreenShareDisabled;
                GlobalVariables.HelpDocumentationUrl = desktopConfig.HelpDocumentationUrl;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error at desktop config on start");
        }

        if (GlobalVariables.DesktopUserInActivityThreshold > 0)
        {
            var inactiveUsers = await _userService.GetInactiveUsersAsync(GlobalVariables.DesktopUserInActivityThreshold).ConfigureAwait(true);
            if (await _userService.RemoveInactiveUsers(inactiveUsers).ConfigureAwait(true))
            {
                await _authHistoryLogService.RemoveInactiveUsersFromAuthHistory(inactiveUsers).ConfigureAwait(true);
            }
        }

        var app = InitializeApp(false);
        if (_appVersionState == AppVersionState.BelowMinimum)
        {
            ChangePage(app, GetPage(app, typeof(Pages.Version.VersionViewModel)));
        }
        else if (await _userService.GetUsersCountAsync().ConfigureAwait(true) > 0)
        {
            ChangePage(app, GetPage(app, typeof(LoginViewModel)));
        }
        else
        {
            ChangePage(app, GetPage(app, typeof(RegistrationViewModel)));
        }
        return app;
    }

    /// <summary>
    /// A fresh shell with the menu for a session that starts (Home, Help, Remove this device,
    /// Logout) or ends (Login, Register, Help). It shows no page: the publisher asks for the next
    /// one.
    /// </summary>
    public AppDto InitializeApp(bool isLoggedIn)
    {
        var app = new AppDto { IsLoggedIn = isLoggedIn };
        var menu = isLoggedIn
            ? new[] { typeof(AuthenticationViewModel), typeof(HelpViewModel), typeof(DeviceRemoveViewModel), typeof(UserSessionViewModel) }
            : new[] { typeof(LoginViewModel), typeof(RegistrationViewModel), typeof(HelpViewModel) };
        foreach (var pageType in menu)
        {
            app.MenuItems.Add((ViewModelBase)_serviceProvider.GetRequiredService(pageType));
        }
        return app;
    }

    /// <summary>
    /// Shows the page for e.AppPage (SelectBarcodeScanner has none, and the page stays), or the
    /// Version page when the version is below the minimum and the event does not skip it.
    /// </summary>
    public void NavigatePage(AppDto app, PageReloadEventData e)
    {
        var pageType = e.AppPage switch
        {
            AppPage.Login => typeof(LoginViewModel),
            AppPage.Authentication => typeof(AuthenticationViewModel),
            AppPage.Registration or AppPage.UserRegistration or AppPage.AddUserRegistration => typeof(RegistrationViewModel),
            AppPage.UserReg or AppPage.RegistrationConfirm => typeof(ConfirmRegistrationViewModel),
            AppPage.UserRegDedicatedMode => typeof(WinHelloChoosePageViewModel),
            AppPage.OverwriteReg => typeof(OverWriteRegistrationViewModel),
            AppPage.TwoDigitAuth => typeof(TwodigitAuthenticationViewModel),
            AppPage.TwoDigitReg => typeof(TwoDigitRegistrationViewModel),
            _ => null
        };
        if (!e.IsVersionPageSkip && _appVersionState == AppVersionState.BelowMinimum)
        {
            pageType = typeof(Pages.Version.VersionViewModel);
        }
        if (pageType == null)
        {
            return;
        }

        if (e.DoMinimizeApp)
        {
            GlobalVariables.IsMinimize = true;
        }
        if (e.UserProfile != null)
        {
            app.UserProfile = e.UserProfile;
        }
        if (e.OrgEmailTooltip != null)
        {
            app.OrgEmailTooltip = e.OrgEmailTooltip;
        }
        ChangePage(app, GetPage(app, pageType), e);
    }

    /// <summary>
    /// Shows nextPage with the event's values on it, and marks it in the menu when it is there.
    /// </summary>
    public void ChangePage(AppDto app, ViewModelBase nextPage, PageReloadEventData pageReloadEvent = null)
    {
        if (pageReloadEvent != null)
        {
            nextPage.UserId = pageReloadEvent.UserId;
            nextPage.IsAppLatestVersion = pageReloadEvent.IsAppLatestVersion;
            if (pageReloadEvent.AuthenticationCode != null)
            {
                nextPage.AuthenticationCode = pageReloadEvent.AuthenticationCode;
            }
            if (pageReloadEvent.Email != null)
            {
                nextPage.Email = pageReloadEvent.Email;
            }
            if (pageReloadEvent.ActiveCode != null)
            {
                nextPage.ActivationCode = pageReloadEvent.ActiveCode;
            }
        }
        app.CurrentPage = nextPage;
        if (app.MenuItems.Contains(nextPage))
        {
            app.ActiveMenuItem = nextPage;
        }
    }

    private ViewModelBase GetPage(AppDto app, Type pageType)
    {
        return app.MenuItems.FirstOrDefault(page => page.GetType() == pageType)
            ?? (ViewModelBase)_serviceProvider.GetRequiredService(pageType);
    }
}
