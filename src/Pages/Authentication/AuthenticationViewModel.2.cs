/*
 * Drives the sign-in code page. Six single-character boxes move focus forward on typing and back
 * on backspace, and a six-character paste into the first box is spread across all of them.
 * AuthenticateAsync sends the code to the user service, plus a chosen organisation's code after a
 * reply with result code 75. Depending on the reply it then publishes a page change through the
 * event aggregator, shows a toaster, logs users out or shows an error. A code held in
 * GlobalVariables.UrlParameterAuthCode is submitted automatically when the page loads and is
 * cleared so it is used once.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Microsoft.Extensions.DependencyInjection;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.ViewModels;
using Solviren.App.Desktop.Pages.Authentication.Dto;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Exceptions;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Action = Solviren.App.Desktop.Services.Enums.Action;
using Status = Solviren.App.Desktop.Services.Enums.Status;

namespace Solviren.App.Desktop.Pages.Authentication;
public class AuthenticationViewModel : ViewModelBase
{
        private readonly IUserService _userService;
        private readonly ILogger _appLogger;
        private readonly IAuditLogService _auditLogService;
        private readonly IAuthHistoryLogService _authHistoryLogService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Result codes from the initial verification that end the session: the user sees the
        /// message, users are logged out and the app is sent to user selection or splash.
        /// </summary>
        private const int DeviceDeletedUserErrorCode = 3;
        private const int SuidNotExistErrorCode = 2;
        /// <summary>
        /// The full code that is submitted. It is kept across a result-75 reply so the organisation
        /// step can resubmit it.
        /// </summary>
        private string? _authenticationCode;
        /// <summary>
        /// Each box holds one character in normal use; only Pass1 briefly holds longer pasted text
        /// until Textchanged trims or spreads it.
        /// </summary>
        private string? _pass1;
        private string? _pass2;
        private string? _pass3;
        private string? _pass4;
        private string? _pass5;
        private string? _pass6;
        private List<OrgNameSuggestionsDto>? _orgNameSuggestions = new();
        private OrgNameSuggestionsDto? _selectedOrg;
        private ICommand? _authenticateCommand;
        private ICommand? _authControlLoaded;
        private ICommand? _textChanged;
        private ICommand? _backSpaceCommand;
        private ICommand? _backClickedCommand;
    /// <summary>
    /// Creates an instance with no services; any member that calls a service or publishes an event
    /// needs the other constructor.
    /// </summary>
    public AuthenticationViewModel()
    {
    }
    /// <summary>
    /// Calling ResetForm here makes every box and the code start as empty strings rather than null.
    /// The AuthenticationCode setter then evaluates the submit button once.
    /// </summary>
    public AuthenticationViewModel(IUserService userService,
        IAuthHistoryLogService authHistoryLogService,
        ILoggerFactory logfactory,
        IAuditLogService auditLogService,
        INotifyService notifyService,
        IEventAggregator eventAggregator)
    {
        _userService = userService;
        _appLogger = logfactory.CreateLogger(typeof(AuthenticationViewModel));
        _auditLogService = auditLogService;
        _authHistoryLogService = authHistoryLogService;
        _eventAggregator = eventAggregator;
        ErrorMessage = string.Empty;
        ResetForm();
        Name = Resource.ResourceFile.Menu_Home;
        ImageSource = @"\Image\Login-Icon.png";
        ActiveImageSource = @"\Image\active_login.png";
        WarningImageSource = @"\Image\Warning-Icon.png";
        WarningYellowImageSource = @"\Image\Warning-Icon1.png";
        SuccessImageSource = @"\Image\Vector.png";
    }
    public string? AuthenticationCode
    {
        get { return _authenticationCode; }

        set
        {
            SetProperty(ref _authenticationCode, value,
                nameof(AuthenticationCode));
            // Every change to the code re-evaluates the submit button, so ResetForm,
            // SetAuthenticationCode and a URL code all refresh it.
            EnableSubmitButton();
        }
    }
    /// <summary>
    /// The Pass setters only notify; focus movement and button state are handled by Textchanged,
    /// which the TextChanged command runs with the box name as its parameter.
    /// </summary>
    public string? Pass1
    {
        get { return _pass1; }

        set
        {
            SetProperty(ref _pass1, value,
                nameof(Pass1));
        }
    }
    public string? Pass2
    {
        get { return _pass2; }

        set
        {
            SetProperty(ref _pass2, value,
                nameof(Pass2));
        }
    }
    public string? Pass3
    {
        get { return _pass3; }

        set
        {
            SetProperty(ref _pass3, value,
                nameof(Pass3));
        }
    }
    public string? Pass4
    {
        get { return _pass4; }

        set
        {
            SetProperty(ref _pass4, value,
                nameof(Pass4));
        }
    }
    public string? Pass5
    {
        get { return _pass5; }

        set
        {
            SetProperty(ref _pass5, value,
                nameof(Pass5));
        }
    }
    public string? Pass6
    {
        get { return _pass6; }

        set
        {
            SetProperty(ref _pass6, value,
                nameof(Pass6));
        }
    }
    public OrgNameSuggestionsDto? SelectedOrg
    {
        get => _selectedOrg;
        set
        {
            // Notifies even when the value is unchanged, then re-evaluates the button, which in
            // the organisation list depends on SelectedOrg.OrgName.
            _selectedOrg = value;
            OnPropertyChanged();
            EnableSubmitButton();
        }
    }
    public List<OrgNameSuggestionsDto> OrgNameSuggestions
    {
        get => _orgNameSuggestions;
        set => SetProperty(ref _orgNameSuggestions, value, nameof(OrgNameSuggestions));
    }
    public ICommand AuthenticateCommand
    {
        get
        {
            // Commands are created on first read and cached, so bindings always receive the same
            // instance.
            _authenticateCommand ??= new AsyncRelayCommand(async () => await AuthenticateAsync());
            return _authenticateCommand;
        }
    }
    public ICommand AuthControlLoaded
    {
        get
        {
            _authControlLoaded ??= new AsyncRelayCommand(async () =>
            {
                // A pending minimise request is applied once and then cleared, so later loads show
                // the window normally.
                if (GlobalVariables.IsMinimize)
                {
                    AppWindowState = WindowState.Minimized;
                    GlobalVariables.IsMinimize = false;
                }
                else
                {
                    AppWindowState = WindowState.Normal;
                }

                ErrorMessage = string.Empty;
                // A code passed in through the URL parameter is submitted without user input. The
                // input box is disabled during the call and the parameter is cleared afterwards.
                if (!string.IsNullOrEmpty(GlobalVariables.UrlParameterAuthCode))
                {
                    SetBusyState(true);
                    AuthenticationCode = GlobalVariables.UrlParameterAuthCode;
                    IsAuthCodeEnabled = false;
                    await AuthenticateAsync();
                    IsAuthCodeEnabled = true;
                    SetBusyState(false);
                    GlobalVariables.UrlParameterAuthCode = String.Empty;
                }
                // Whatever the automatic attempt produced, loading ends on the code stack with all
                // boxes and the code cleared.
                IsAuthStackVisible = true;
                IsOrgListVisible = false;
                ResetForm();
            });
            return _authControlLoaded;
        }
    }
    public ICommand TextChanged
    {
        get
        {
            _textChanged ??= new RelayCommand((cmd) => { Textchanged(cmd); });
            return _textChanged;
        }
    }
    public ICommand BackSpaceCommand
    {
        get
        {
            _backSpaceCommand ??= new RelayCommand((x) => { BackSpacePressed(x); });
            return _backSpaceCommand;
        }
    }
    public ICommand BackClickedCommand
    {
        get
        {
            _backClickedCommand ??= new RelayCommand((x) => { BackClickedAsync(); });
            return _backClickedCommand;
        }
    }
    /// <summary>
    /// Returns from the organisation list to the code stack. SelectedOrg is assigned last, so its
    /// button check runs in stack mode and depends on AuthenticationCode.
    /// </summary>
    private void BackClickedAsync()
    {
        IsOrgListVisible = false;
        IsAuthStackVisible = true;
        SelectedOrg = new OrgNameSuggestionsDto();
    }
    /// <summary>
    /// Backspace in a filled box clears only that box and keeps focus. In an empty box it clears
    /// the previous box and moves focus back one element; for example, backspace in an empty Pass4
    /// clears Pass3. Pass1 is only cleared, since nothing precedes it.
    /// </summary>
    private void BackSpacePressed(object name)
    {
        // The command parameter must be a string naming the box; any other type makes this cast
        // throw.
        var controlName = (string)name;
        var doMoveControl = false;
        switch (controlName)
        {
            case "Pass1":
                Pass1 = string.Empty;
                break;
            case "Pass2":
                if (!string.IsNullOrEmpty(Pass2))
                {
                    Pass2 = string.Empty;
                    doMoveControl = false;
                    break;
                }
                else
                {
                    Pass1 = string.Empty;
                    doMoveControl = true;
                    break;
                }
            case "Pass3":
                if (!string.IsNullOrEmpty(Pass3))
                {
                    Pass3 = string.Empty;
                    doMoveControl = false;
                    break;
                }
                else
                {
                    Pass2 = string.Empty;
                    doMoveControl = true;
                    break;
                }
            case "Pass4":
                if (!string.IsNullOrEmpty(Pass4))
                {
                    Pass4 = string.Empty;
                    doMoveControl = false;
                    break;
                }
                else
                {
                    Pass3 = string.Empty;
                    doMoveControl = true;
                    break;
                }
            case "Pass5":
                if (!string.IsNullOrEmpty(Pass5))
                {
                    Pass5 = string.Empty;
                    doMoveControl = false;
                    break;
                }
                else
                {
                    Pass4 = string.Empty;
                    doMoveControl = true;
                    break;
                }
            case "Pass6":
                if (!string.IsNullOrEmpty(Pass6))
                {
                    Pass6 = string.Empty;
                    doMoveControl = false;
                    break;
                }
                else
                {
                    Pass5 = string.Empty;
                    doMoveControl = true;
                    break;
                }
        }
        // Focus moves from whatever element holds keyboard focus; nothing happens when that
        // element is not a UIElement.
        if (doMoveControl)
        {
            (Keyboard.FocusedElement as UIElement)?.MoveFocus(
                new TraversalRequest(FocusNavigationDirection.Previous));
        }
    }
    /// <summary>
    /// Runs after a box changes: refreshes the button, handles pasted text in Pass1, then moves
    /// focus forward when the named box is non-empty. For example, typing 7 into Pass2 advances
    /// focus, while clearing a box leaves focus in place.
    /// </summary>
    private void Textchanged(object name)
    {
        EnableSubmitButton();
        var controlName = (string)name;
        var doMoveControl = false;
#region Copy Paste
        // Two to five characters in Pass1 are cut to the first one and focus stays put; for
        // example, "48" becomes "4". Exactly six untrimmed characters skip this branch and reach
        // the spread below.
        if (!string.IsNullOrEmpty(Pass1) && Pass1.Length > 1 && Pass1.Length < 6)
        {
            Pass1 = Pass1[0].ToString();
            return;
        }
        // A paste of six characters once trimmed into the first box is spread across all six
        // boxes, e.g. "482913" gives Pass1 "4" through Pass6 "3".
        if (!string.IsNullOrEmpty(Pass1) && Pass1.Trim().Length == 6)
        {
            var passArr = Pass1.Trim().ToCharArray();
            Pass1 = passArr[0].ToString();
            Pass2 = passArr[1].ToString();
            Pass3 = passArr[2].ToString();
            Pass4 = passArr[3].ToString();
            Pass5 = passArr[4].ToString();
            Pass6 = passArr[5].ToString();
            // After spreading, focus moves forward once from the focused element.
            MoveToNextControl(true);
            return;
        }

        #endregion
        switch (controlName)
        {
            case "Pass1":
                if (!string.IsNullOrEmpty(Pass1)) doMoveControl = true;
                break;
            case "Pass2":
                if (!string.IsNullOrEmpty(Pass2)) doMoveControl = true;
                break;
            case "Pass3":
                if (!string.IsNullOrEmpty(Pass3)) doMoveControl = true;
                break;
            case "Pass4":
                if (!string.IsNullOrEmpty(Pass4)) doMoveControl = true;
                break;
            case "Pass5":
                if (!string.IsNullOrEmpty(Pass5)) doMoveControl = true;
                break;
            case "Pass6":
                if (!string.IsNullOrEmpty(Pass6)) doMoveControl = true;
                break;
        }
        MoveToNextControl(doMoveControl);
    }
    /// <summary>
    /// In the code stack, the button is enabled by a non-empty AuthenticationCode or by
    /// GlobalVariables.FlagForListening. In the organisation list only a selection with a non-empty
    /// OrgName enables it, so a new empty OrgNameSuggestionsDto disables it.
    /// </summary>
    private void EnableSubmitButton()
    {
        IsSubmitBtnEnable = IsAuthStackVisible
            ? ((!string.IsNullOrEmpty(AuthenticationCode)) || (GlobalVariables.FlagForListening))
            : !string.IsNullOrEmpty(SelectedOrg?.OrgName);
    }
    /// <summary>
    /// string.Join treats null entries as empty, so boxes "4" and "8" with four empty boxes give
    /// "48".
    /// </summary>
    public void SetAuthenticationCode()
    {
        string[] authentication =  { Pass1!, Pass2!, Pass3!, Pass4!, Pass5!, Pass6! };
        AuthenticationCode = string.Join("", authentication);
    }
    /// <summary>
    /// Clears the boxes before the code, so the final setter re-evaluates the button with
    /// everything empty.
    /// </summary>
    public override void ResetForm()
    {
        Pass1 = string.Empty;
        Pass2 = string.Empty;
        Pass3 = string.Empty;
        Pass4 = string.Empty;
        Pass5 = string.Empty;
        Pass6 = string.Empty;
        AuthenticationCode = string.Empty;
    }
    /// <summary>
    /// Closing the popup also minimises the window.
    /// </summary>
    protected override void PopupCloseClickEvent()
    {
        IsPopupOpen = false;
        AppWindowState = WindowState.Minimized;
    }
    /// <summary>
    /// Order matters here. A URL code replaces the typed code, the input is checked only in the
    /// code stack, and connectivity is checked before any service call. Everything after that runs
    /// in a try block whose failures are logged and shown as generic error text.
    /// </summary>
    public async Task AuthenticateAsync()
    {
        // The URL parameter is consumed here so that a later submit uses the typed code.
        if (!string.IsNullOrEmpty(GlobalVariables.UrlParameterAuthCode))
        {
            AuthenticationCode = GlobalVariables.UrlParameterAuthCode;
        }
        GlobalVariables.UrlParameterAuthCode = String.Empty;

        // In the organisation list the code is not rechecked; it still holds the value kept from
        // the result-75 reply.
        if (IsAuthStackVisible)
        {
            if (string.IsNullOrEmpty(AuthenticationCode) ||
                string.IsNullOrWhiteSpace(AuthenticationCode))
            {
                ErrorMessage = Resource.ResourceFile.Error_PleaseEnterAValidCode;
                return;
            }
        }

        // Without a connection the method returns with busy state and ErrorMessage unchanged.
        var internetResult = await CheckInternet();
        if (!internetResult)
        {
            return;
        }

        try
        {
            ErrorMessage = string.Empty;
            SetBusyState(true);
            // A missing local user throws UserException, which the catch below replaces with the
            // generic error text. ConfigureAwait(true) keeps continuations on the UI context for
            // the property updates that follow.
            var user = await _userService.GetUserByUserIdAsync(UserId).ConfigureAwait(true) ?? throw new UserException(Resource.ResourceFile.Error_NoUserFound);
            var IntialAuthenticationResponse =
                await _userService.IntialLoginVerificationAsync(AuthenticationCode.Trim(), UserId, SelectedOrg?.OrgCode).ConfigureAwait(true);
            // Result codes 84 and 85 switch to the yellow warning icon; every other reply restores
            // the default icon.
            if (IntialAuthenticationResponse.ResultCode == 85 || IntialAuthenticationResponse.ResultCode == 84)
            {
                WarningImageSource = WarningYellowImageSource;
            }

            else
            {
                WarningImageSource = @"\Image\Warning-Icon.png";
            }
            OrgNameSuggestions = IntialAuthenticationResponse.OrgCodes;
            GlobalVariables.OrgCodeTwoFact = IntialAuthenticationResponse.OrgCode;
            // Result code 75 swaps the code stack for the organisation list filled from OrgCodes,
            // and the button is then re-evaluated under the new visibility.
            IsOrgListVisible = IntialAuthenticationResponse.ResultCode == 75;
            IsAuthStackVisible = !IsOrgListVisible;
            EnableSubmitButton();
            // A successful reply with an empty Action publishes a page change: Source WEBAUTHN
            // goes to TwoDigitReg and any other source to TwoDigitAuth, both with the trimmed
            // code. No return follows, so a successful reply continues to the history and audit
            // logging below.
            if (IntialAuthenticationResponse.Action == "" && IntialAuthenticationResponse.IsSuccess)
            {
                GlobalVariables.TwofactorSession = IntialAuthenticationResponse.SessionTime;
                
                if (IntialAuthenticationResponse.Source == "WEBAUTHN") //check authentication source
                {
                    PerformPageRedirectReg(user.UserId,AuthenticationCode.Trim());
                    SetBusyState(false);
                }

                else
                {
                    PerformPageRedirectAuth(user.UserId, AuthenticationCode.Trim());
                    SetBusyState(false);
                }
            }
                // Result code 72 is shown as a toaster with the reply's message, and the call ends
                // after clearing the form, so no history or audit entry is written.
                if (IntialAuthenticationResponse.ResultCode == 72)
                {
                    IntialAuthenticationResponse.IsSuccess = true;
                    var summessage = IntialAuthenticationResponse.ErrorMessage ?? "";
                    ResetForm();
                    SetBusyState(false);
                    ToasterMessage = summessage;
                    SetToasterTimer();
                    return;
                } 
            // Codes 3 and 2 first show the message for two seconds, log users out, publish the
            // logout event, and redirect to UserSelection when any user remains or to Splash
            // otherwise. Every failure then shows the reply's message and returns.
            if (!IntialAuthenticationResponse.IsSuccess)
            {
                if (IntialAuthenticationResponse.ResultCode is DeviceDeletedUserErrorCode or SuidNotExistErrorCode)
                {
                    SetBusyState(false);
                    ErrorMessage = IntialAuthenticationResponse.ErrorMessage ?? "";
                    await Task.Delay(2000);
                    ResetForm();
                    await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);
                    var count = await _userService.GetUsersCountAsync().ConfigureAwait(true);
                    RaiseLoginEvent();
                    RaisePageRedirectEvent(count);
                }
                ErrorMessage = IntialAuthenticationResponse.ErrorMessage ?? "";
                // A result-75 failure keeps the code so the organisation step can resubmit it.
                // Other failures clear it, which disables the button unless FlagForListening is
                // set.
                if (IntialAuthenticationResponse.ResultCode != 75)
                {
                    AuthenticationCode = string.Empty;
                }

                SetBusyState(false);
                return;
            }
            // Reaching this point needs IsSuccess to be true, so the entries are logged with state
            // Success.
            var isSuccess = IntialAuthenticationResponse.IsSuccess;
            var auditmessage = isSuccess ? "Successfully Logged In" : IntialAuthenticationResponse.ErrorMessage;
            var state = isSuccess ? Status.Success : Status.Failed;
            var popupMessage = isSuccess ? "You are successfully logged in" : IntialAuthenticationResponse.ErrorMessage;

            // The history entry reads AuthenticationCode, so it must be written before ResetForm
            // clears the code.
            await SaveAuthHistoryAsync(user, state).ConfigureAwait(true);
            SaveAuditLog(auditmessage!, state, user.UserName);
            ResetForm();
            SetBusyState(false);

            ToasterMessage = popupMessage;
            SetToasterTimer();
        }
        catch (Exception exception)
        {
            SetBusyState(false);
            _appLogger.LogError(exception, exception.Message);
            ErrorMessage = Resource.ResourceFile.Error_AnUnhandledErrorOccured;
        }
    }
    /// <summary>
    /// Goes to UserSelection when count is above zero, for example 2 remaining users, and to Splash
    /// when count is 0.
    /// </summary>
    private void RaisePageRedirectEvent(int count)
    {
        var eventData = new PageReloadEventData
        {
            AppPage = count > 0 ? AppPage.UserSelection : AppPage.Splash,
            IsVersionPageSkip = true
        };
        _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventData);
    }
    private void RaiseLoginEvent()
    {
        _eventAggregator.GetEvent<UserLogoutEvent>().Publish(false);
    }
    /// <summary>
    /// Differs from PerformPageRedirectAuth only in the target page, TwoDigitReg.
    /// </summary>
    private void PerformPageRedirectReg(int userId,string authCode)
    {
        ErrorMessage = string.Empty;
        var eventData = new PageReloadEventData
        {
            UserId = userId,
            AppPage = AppPage.TwoDigitReg,
            IsLoggedIn = true,
            IsAppLatestVersion = IsAppLatestVersion,
            IsVersionPageSkip = true,
            AuthenticationCode = authCode
        };
        _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventData);
    }
    private void PerformPageRedirectAuth(int userId, string authCode)
    {
        ErrorMessage = string.Empty;
        var eventData = new PageReloadEventData
        {
            UserId = userId,
            AppPage = AppPage.TwoDigitAuth,
            IsLoggedIn = true,
            IsAppLatestVersion = IsAppLatestVersion,
            IsVersionPageSkip = true,
            AuthenticationCode = authCode
        };
        _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventData);
    }
    /// <summary>
    /// After the base timer handling, the window is minimised.
    /// </summary>
    protected override void TimerStopEvent()
    {
            base.TimerStopEvent();
            AppWindowState = WindowState.Minimized;
    }
    #region Helper
    /// <summary>
    /// Static because it only uses the global keyboard focus. A false argument, or a focused
    /// element that is not a UIElement, leaves focus unchanged.
    /// </summary>
    private static void MoveToNextControl(bool canMove)
    {
        if (!canMove)
            return;

        if (Keyboard.FocusedElement is UIElement keyboard)
        {
            keyboard.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }
    /// <summary>
    /// Records a Login action, with the enum names as text for the action and the status.
    /// </summary>
    private void SaveAuditLog(string info, Status status, string createdBy)
    {
        var auditObject = new AuditLogDto
        {
            Action = Action.Login.ToString(),
            CreatedBy = createdBy,
            Info = info,
            Status = status.ToString()
        };

        _auditLogService.AddAuditLog(auditObject);
    }
    /// <summary>
    /// new Guid throws for ZID or SUID text that is not a GUID, and the caller's catch then shows
    /// the generic error. CreatedOn is in local time.
    /// </summary>
    private async Task SaveAuthHistoryAsync(UserModel userModel, Status status)
    {
        var authHistoryEntity = new AuthHistoryEntity
        {
            ZID = new Guid(userModel.ZID!),
            SUID = new Guid(userModel.SUID!),
            AuthCode = AuthenticationCode,
            CreatedBy = userModel.UserName,
            CreatedOn = DateTime.Now,
            UserPublicKey = userModel.PublicKey,
            Status = status.ToString()
        };
        await _authHistoryLogService.AddAuthHistoryAsync(authHistoryEntity).ConfigureAwait(true);
    }
    #endregion
}
