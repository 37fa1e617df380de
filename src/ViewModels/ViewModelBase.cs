using CommunityToolkit.Mvvm.ComponentModel;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Solviren.App.Desktop.ViewModels;

/// <summary>
/// Base of every page view model: change notification, the state the pages and navigation share,
/// the toaster and max-session timers, the popup and the connectivity and version checks.
/// </summary>
public class ViewModelBase : ObservableObject
{
    /// <summary>
    /// One max-session timer for the whole app: a page starts it and another page may stop it.
    /// </summary>
    private static DispatcherTimer? _maxSessionTimer;
    private DispatcherTimer? _toasterTimer;
    private ICommand? _popupCloseCommand;

    protected NetworkMonitorService _networkMonitor = NetworkMonitorService.Shared;

    private string? _name;
    private string? _imageSource;
    private string? _activeImageSource;
    private string? _warningImageSource;
    private string? _warningYellowImageSource;
    private string? _successImageSource;
    private string? _minVersionImageSource;
    private string? _latestVersionImageSource;
    private string? _hideimageSource;
    private string? _showHidePasswordImageSource;
    private string? _errorMessage;
    private bool _isErrorMessageVisible = true;
    private string? _toasterMessage;
    private bool _isPopupOpen;
    private string? _popupMessage;
    private int _userId;
    private string? _authenticationCode;
    private string? _email;
    private string? _activationCode;
    private bool _isAppLatestVersion;
    private bool _isUpdatedVersion = true;
    private bool _isSubmitBtnEnable;
    private bool _isPasswordVisible;
    private bool _isTextPasswordVisible;
    private WindowState _appWindowState = WindowState.Normal;
    private string? _authTypeSingleUser;
    private bool _isWinHelloChecked;
    private bool _isWinHelloPopupVisible;
    private bool _showCheckboxforWinHello;
    private bool _isComboLoading;
    private bool _isAuthStackVisible;
    private bool _isOrgListVisible;
    private bool _isAuthCodeEnabled = true;
    private bool _isWinhelloSubmitButtonEnabled = true;
    private string? _appVersion;
    private string? _appVersionView;

    #region Properties
    public string? Name { get => _name; set => SetProperty(ref _name, value); }
    public string? ImageSource { get => _imageSource; set => SetProperty(ref _imageSource, value); }
    public string? ActiveImageSource { get => _activeImageSource; set => SetProperty(ref _activeImageSource, value); }
    public string? WarningImageSource { get => _warningImageSource; set => SetProperty(ref _warningImageSource, value); }
    public string? WarningYellowImageSource { get => _warningYellowImageSource; set => SetProperty(ref _warningYellowImageSource, value); }
    public string? SuccessImageSource { get => _successImageSource; set => SetProperty(ref _successImageSource, value); }
    public string? MinVersionImageSource { get => _minVersionImageSource; set => SetProperty(ref _minVersionImageSource, value); }
    public string? LatestVersionImageSource { get => _latestVersionImageSource; set => SetProperty(ref _latestVersionImageSource, value); }
    public string? HideimageSource { get => _hideimageSource; set => SetProperty(ref _hideimageSource, value); }
    public string? ShowHidePasswordImageSource { get => _showHidePasswordImageSource; set => SetProperty(ref _showHidePasswordImageSource, value); }
    public string? ErrorMessage { get => _errorMessage; set => SetProperty(ref _errorMessage, value); }
    public bool IsErrorMessageVisible { get => _isErrorMessageVisible; set => SetProperty(ref _isErrorMessageVisible, value); }
    public string? ToasterMessage { get => _toasterMessage; set => SetProperty(ref _toasterMessage, value); }
    public bool IsPopupOpen { get => _isPopupOpen; set => SetProperty(ref _isPopupOpen, value); }
    public string? PopupMessage { get => _popupMessage; set => SetProperty(ref _popupMessage, value); }

    /// <summary>
    /// Filled by navigation from PageReloadEventData.UserId.
    /// </summary>
    public int UserId { get => _userId; set => SetProperty(ref _userId, value); }

    /// <summary>
    /// Filled by navigation; virtual so a page that declares its own reaches it too.
    /// </summary>
    public virtual string? AuthenticationCode { get => _authenticationCode; set => SetProperty(ref _authenticationCode, value); }

    /// <summary>
    /// Filled by navigation; virtual so a page that declares its own reaches it too.
    /// </summary>
    public virtual string? Email { get => _email; set => SetProperty(ref _email, value); }

    /// <summary>
    /// Filled by navigation from PageReloadEventData.ActiveCode.
    /// </summary>
    public string? ActivationCode { get => _activationCode; set => SetProperty(ref _activationCode, value); }
    public bool IsAppLatestVersion { get => _isAppLatestVersion; set => SetProperty(ref _isAppLatestVersion, value); }
    public bool IsUpdatedVersion { get => _isUpdatedVersion; set => SetProperty(ref _isUpdatedVersion, value); }
    public bool IsSubmitBtnEnable { get => _isSubmitBtnEnable; set => SetProperty(ref _isSubmitBtnEnable, value); }
    public bool IsPasswordVisible { get => _isPasswordVisible; set => SetProperty(ref _isPasswordVisible, value); }
    public bool IsTextPasswordVisible { get => _isTextPasswordVisible; set => SetProperty(ref _isTextPasswordVisible, value); }
    public WindowState AppWindowState { get => _appWindowState; set => SetProperty(ref _appWindowState, value); }
    public string? AuthTypeSingleUser { get => _authTypeSingleUser; set => SetProperty(ref _authTypeSingleUser, value); }
    public bool IsWinHelloChecked { get => _isWinHelloChecked; set => SetProperty(ref _isWinHelloChecked, value); }
    public bool IsWinHelloPopupVisible { get => _isWinHelloPopupVisible; set => SetProperty(ref _isWinHelloPopupVisible, value); }
    public bool ShowCheckboxforWinHello { get => _showCheckboxforWinHello; set => SetProperty(ref _showCheckboxforWinHello, value); }
    public bool IsComboLoading { get => _isComboLoading; set => SetProperty(ref _isComboLoading, value); }
    public bool IsAuthStackVisible { get => _isAuthStackVisible; set => SetProperty(ref _isAuthStackVisible, value); }
    public bool IsOrgListVisible { get => _isOrgListVisible; set => SetProperty(ref _isOrgListVisible, value); }
    public bool IsAuthCodeEnabled { get => _isAuthCodeEnabled; set => SetProperty(ref _isAuthCodeEnabled, value); }
    public bool IsWinhelloSubmitButtonEnabled { get => _isWinhelloSubmitButtonEnabled; set => SetProperty(ref _isWinhelloSubmitButtonEnabled, value); }
    public string? AppVersion { get => _appVersion; set => SetProperty(ref _appVersion, value); }
    public string? AppVersionView { get => _appVersionView; set => SetProperty(ref _appVersionView, value); }

    public ICommand PopupCloseCommand => _popupCloseCommand ??= new RelayCommand(_ => PopupCloseClickEvent());
    #endregion

    /// <summary>
    /// Shows the wait cursor until the dispatcher is next idle; false leaves the reset to that.
    /// </summary>
    protected void SetBusyState(bool isBusy)
    {
        if (isBusy)
        {
            UIService.SetBusyState();
        }
    }

    /// <summary>
    /// False when the heartbeat fails; the page then shows the no-network message.
    /// </summary>
    protected async Task<bool> CheckInternet()
    {
        var isAvailable = await _networkMonitor.IsInternetAvailable().ConfigureAwait(true);
        if (!isAvailable)
        {
            ErrorMessage = ResourceFile.NoNetwork;
        }
        return isAvailable;
    }

    /// <summary>
    /// True when the running version is the latest; a failed version request counts as latest.
    /// </summary>
    protected async Task<bool> EvaluateAppVersionAsync(IValidationService validationService)
    {
        try
        {
            var version = await validationService.HandleAppVersionAsync().ConfigureAwait(true);
            IsAppLatestVersion = GetAppVersionState(version.Version) == AppVersionState.UpToDate;
        }
        catch (Exception)
        {
            IsAppLatestVersion = true;
        }
        return IsAppLatestVersion;
    }

    /// <summary>
    /// Compares this assembly's version with the server's minimum and latest; a value that is not a
    /// version is not compared.
    /// </summary>
    internal static AppVersionState GetAppVersionState(VersionInfo? versionInfo)
    {
        var current = Assembly.GetExecutingAssembly().GetName().Version;
        if (Version.TryParse(versionInfo?.Min, out var min) && current < min)
        {
            return AppVersionState.BelowMinimum;
        }
        if (Version.TryParse(versionInfo?.Latest, out var latest) && current < latest)
        {
            return AppVersionState.UpdateAvailable;
        }
        return AppVersionState.UpToDate;
    }

    /// <summary>
    /// Shows ToasterMessage for three seconds, then calls TimerStopEvent.
    /// </summary>
    protected void SetToasterTimer()
    {
        _toasterTimer?.Stop();
        _toasterTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        _toasterTimer.Tick += (sender, e) => TimerStopEvent();
        _toasterTimer.Start();
    }

    protected virtual void TimerStopEvent()
    {
        _toasterTimer?.Stop();
        _toasterTimer = null;
        ToasterMessage = string.Empty;
        IsErrorMessageVisible = true;
    }

    /// <summary>
    /// Starts the session timer anew for GlobalVariables.DesktopMaxSession seconds; on expiry this
    /// page's MaxSessionTimerStopEvent runs. Zero or less starts none.
    /// </summary>
    protected void SetMaxSessionTimer()
    {
        StopMaxSessionTimer();
        if (GlobalVariables.DesktopMaxSession <= 0)
        {
            return;
        }
        _maxSessionTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(GlobalVariables.DesktopMaxSession) };
        _maxSessionTimer.Tick += (sender, e) => MaxSessionTimerStopEvent();
        _maxSessionTimer.Start();
    }

    protected virtual void MaxSessionTimerStopEvent()
    {
        StopMaxSessionTimer();
    }

    private static void StopMaxSessionTimer()
    {
        _maxSessionTimer?.Stop();
        _maxSessionTimer = null;
    }

    protected void ShowPopup(string message)
    {
        PopupMessage = message;
        IsPopupOpen = true;
    }

    protected virtual void PopupCloseClickEvent()
    {
        IsPopupOpen = false;
    }

    public virtual void ResetForm()
    {
    }
}
