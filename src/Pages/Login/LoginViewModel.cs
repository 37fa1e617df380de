/*
 * Runs the login screen, which accepts either a six-digit passcode or a Windows Hello passkey. It
 * loads the stored users through the user service and fills a sorted suggestion list. For a
 * passcode login it joins the six digit boxes, hashes the result with SHA-256 and sends it with
 * the username and organisation email to the user service. On a dedicated device, a user whose
 * auth type is WinHello signs in through the passkey authenticator instead, and a PIN user can opt
 * in to registering a passkey after a passcode login. Each completed sign-in publishes a logged-in
 * event, starts the idle session and publishes a page reload event that moves to the
 * authentication page. Handlers share _users, AuthTypeSingleUser, SelectedUser and the digit
 * fields, and the control-loaded path fills _users before the passcode handlers read its count.
 */
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Pages.Login.Dto;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Exceptions;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.ViewModels;
using Microsoft.Extensions.Logging;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Solviren.App.Desktop.Pages.Login;

/// <summary>
/// View model behind the login page. Members used here but not declared, such as SetBusyState,
/// ErrorMessage, IsSubmitBtnEnable, the IsEnabledPass flags and the image properties, come from
/// PasscodeViewModelBase or its bases.
/// </summary>
public class LoginViewModel : PasscodeViewModelBase
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IValidationService _validationService;
    private readonly IUserService _userService;
    private readonly ILogger _appLogger;
    private readonly IApplicationIdleService _applicationIdleService;
    private readonly IAuditLogService _auditLogService;
    private readonly IUserRepository _userRepository;
    private readonly IPasskeyAuthenticator _passkeyAuthenticator;
    /// <summary>
    /// Name used for the latest login attempt. LoginAsync and RemindmeLaterAsync derive it from
    /// UserName or from SelectedUser.
    /// </summary>
    private string username;
    /// <summary>
    /// Text matched to the signed-in user. It is stored in GlobalVariables.SelectedUserDisplayText
    /// and shown in the header greeting.
    /// </summary>
    private string displayText;

    /// <summary>
    /// Leaves every injected service, the logger and the image paths unset.
    /// </summary>
    public LoginViewModel()
    {
    }
    /// <summary>
    /// Sets the image paths, stores the services and creates the logger. The call to
    /// OnUserNameDropdownChanged runs the dropdown logic once while SelectedUser and _users are
    /// still null. On a dedicated device this shows the PIN boxes and the WinHello opt-in checkbox.
    /// On any device it opens the dropdown.
    /// </summary>
    public LoginViewModel(IUserService userService, IEventAggregator eventAggregator, ILoggerFactory logfactory, IAuditLogService auditLogService, IValidationService validationService, IUserRepository userRepository, IApplicationIdleService applicationIdleService, IPasskeyAuthenticator passkeyAuthenticator)
    {
        _passkeyAuthenticator = passkeyAuthenticator;
        ImageSource = "\\Image\\Login-Icon.png";
        ActiveImageSource = "\\Image\\active_login.png";
        ShowPcodeImageSource = "\\Image\\Passcode-show.ico";
        HideimageSource = "\\Image\\Passcode-hide.ico";
        WarningImageSource = "\\Image\\Warning-Icon.png";
        WarningYellowImageSource = "\\Image\\Warning-Icon1.png";
        SuccessImageSource = "\\Image\\Vector.png";
        MinVersionImageSource = "\\Image\\MinVersion.png";
        LatestVersionImageSource = "\\Image\\LatestVersion.png";
        _auditLogService = auditLogService;
        _userService = userService;
        _eventAggregator = eventAggregator;
        _validationService = validationService;
        _userRepository = userRepository;
        _appLogger = logfactory.CreateLogger(typeof(LoginViewModel));
        SetBusyState(false);
        Name = ResourceFile.Menu_UserLogin;
        // The password starts masked. ToggleShowHidePassword uses the icon as its state by
        // comparing it against HideimageSource, so this icon and the two visibility flags must be
        // set together.
        ShowHidePasswordImageSource = HideimageSource;
        IsPasswordVisible = true;
        OnUserNameDropdownChanged();
        _applicationIdleService = applicationIdleService;
    }
    #region PropertyValues
    private string _userName;
    /// <summary>
    /// The setter re-evaluates the login button on every change. Typing a name, or selecting a
    /// suggestion (the SelectedUser setter copies into UserName), can therefore enable login.
    /// </summary>
    public string UserName
    {
        get => _userName;
        set
        {
            SetProperty(ref _userName, value);
            ValidateLoginButton();
        }
    }
    private string _orgEmail;
    public string OrgEmail { get => _orgEmail; set => SetProperty(ref _orgEmail, value); }
    private string _password;
    public string Password { get => _password; set => SetProperty(ref _password, value); }
    private string _chooseUserText;
    public string ChooseUserText { get => _chooseUserText; set => SetProperty(ref _chooseUserText, value); }
    /// <summary>
    /// Pass1 to Pass6 each hold one digit box. SetPassword joins them in this order into Password.
    /// </summary>
    private string _pass1;
    public string Pass1 { get => _pass1; set => SetProperty(ref _pass1, value); }
    private string _pass2;
    public string Pass2 { get => _pass2; set => SetProperty(ref _pass2, value); }
    private string _pass3;
    public string Pass3 { get => _pass3; set => SetProperty(ref _pass3, value); }
    private string _pass4;
    public string Pass4 { get => _pass4; set => SetProperty(ref _pass4, value); }
    private string _pass5;
    public string Pass5 { get => _pass5; set => SetProperty(ref _pass5, value); }
    private string _pass6;
    public string Pass6 { get => _pass6; set => SetProperty(ref _pass6, value); }
    /// <summary>
    /// True when zero or one user is loaded. In that case a free text box replaces the dropdown.
    /// </summary>
    private bool _isUserTextBoxEnabled;
    public bool IsUserTextBoxEnabled { get => _isUserTextBoxEnabled; set => SetProperty(ref _isUserTextBoxEnabled, value); }
    private UserNameSuggestionDto _selectedUser;
    private bool _isUserNameDropDownOpen;
    public bool IsUserNameDropDownOpen { get => _isUserNameDropDownOpen; set => SetProperty(ref _isUserNameDropDownOpen, value); }
    /// <summary>
    /// Set to true by OpenDropdownOnSpacebar.
    /// </summary>
    private bool _isSpaceBarPressed;
    public bool IsSpaceBarPressed { get => _isSpaceBarPressed; set => SetProperty(ref _isSpaceBarPressed, value); }

    private bool _dropDownVisibility;
    public bool DropDownVisibility { get => _dropDownVisibility; set => SetProperty(ref _dropDownVisibility, value); }

    private bool _pinVisibility;
    public bool PinVisibility { get => _pinVisibility; set => SetProperty(ref _pinVisibility, value); }
    private ObservableCollection<UserNameSuggestionDto> _userNameSuggestions = new();

    /// <summary>
    /// Users from GetAllUsersAsync, sorted by UserName. The field is null until the first load.
    /// When that load fails it becomes an empty list. A count of exactly one switches several
    /// branches into single-user mode.
    /// </summary>
    private List<UserModel> _users;
    /// <summary>
    /// Incremented by AfterWinHelloProceedCommand. While it is nonzero, the next LoginAsync on a
    /// dedicated device skips the passkey prompt for a WinHello user, and LoginAsync then resets it
    /// to zero.
    /// </summary>
    private int winHelloEnableButtonPressed = 0;
    /// <summary>
    /// Selecting a suggestion first runs the dropdown logic, then copies the suggestion's UserName,
    /// which re-evaluates the login button. The dropdown logic is async void and is not awaited, so
    /// the copy can happen while a passkey support check is still pending.
    /// </summary>
    public UserNameSuggestionDto SelectedUser
    {
        get => _selectedUser;
        set
        {
            // The value is assigned without SetProperty, so the change notification is raised at
            // the end, after UserName has been updated.
            _selectedUser = value;
            OnUserNameDropdownChanged();
            // An empty DTO, like the one ResetForm assigns, leaves UserName untouched when its
            // UserName is null or empty.
            if (_selectedUser != null && !string.IsNullOrEmpty(_selectedUser.UserName))
            {
                UserName = _selectedUser.UserName;
            }
            OnPropertyChanged(nameof(SelectedUser)); // Ensure UI updates
        }
    }
    /// <summary>
    /// Last accepted value of Pass6. PassChangedAsync compares against it to tell a deletion from
    /// new input, so that only new input in the sixth box starts a login.
    /// </summary>
    private string previousPass6 = string.Empty;
    #endregion

    /// <summary>
    /// Runs after the WinHello registration popup and completes the sign-in for the current user
    /// without a password. It raises winHelloEnableButtonPressed so that the next LoginAsync skips
    /// the passkey prompt once.
    /// </summary>
    public ICommand AfterWinHelloProceedCommand => _afterWinHelloProceedCommand ??= new AsyncRelayCommand<object>(async l =>
    {
        try
        {
            IsWinHelloPopupVisible = false;
            winHelloEnableButtonPressed++;
            int userid = GetUserId();
            SetBusyState(true);
            await SetWinHelloForUserAsync(userid);
            SetBusyState(false);
        }
        catch(Exception ex) 
        {
            // On failure the exception message is shown and the busy state is cleared, so the
            // screen is not left locked.
            ErrorMessage = ex.Message;
            SetBusyState(false);
            _appLogger.LogError(ex, "Error at AfterWinHelloProceed");
        }
    });

    /// <summary>
    /// Backing field for the lazily created command. The ??= in the getter builds the command on
    /// first access and returns the same instance afterwards.
    /// </summary>
    private ICommand _afterWinHelloProceedCommand;

    /// <summary>
    /// Toggles IsWinHelloChecked. LoginAsync reads this flag after a successful passcode login to
    /// decide whether to register a passkey.
    /// </summary>
    public ICommand CheckBoxCheckedCommand => _checkBoxCheckedCommand ??= new RelayCommand(l => OnWinHelloChecked(l));

    /// <summary>
    /// Completes a sign-in for userid without a password check. It publishes the logged-in event,
    /// starts the idle session, updates the logout status of all users and then sets this user's
    /// login flag, before updating the header.
    /// </summary>
    private async Task SetWinHelloForUserAsync(int userid)
    {
        PublishUserLogoutEvent(true);
        _applicationIdleService.InitializeIdleSession();
        await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);
        await _userRepository.UpdateUserLoginFlagAsync(userid).ConfigureAwait(true);
        // The display text comes from the suggestion with a matching UserId, or from OrgEmail when
        // there are no suggestions. If suggestions exist but none matches, displayText is null and
        // the header is left unchanged.
        if (UserNameSuggestions.Count > 0)
        {
            displayText = UserNameSuggestions.FirstOrDefault(user => user.UserId == userid)?.UserNameDisplayText;
        }
        else
        {
            displayText = OrgEmail;
        }
        if (displayText != null)
        {
            GlobalVariables.SelectedUserDisplayText = displayText;
            ChangeHeaderProfile(userid, displayText);
        }
        SetMaxSessionTimer();
    }
    /// <summary>
    /// Clears IsWinHelloChecked, so a later passcode login completes the sign-in instead of
    /// registering a passkey.
    /// </summary>
    public ICommand CheckBoxUnCheckedCommand => _checkBoxUnCheckedCommand ??= new RelayCommand(l => OnWinHelloUnchecked(l));
    private void OnWinHelloChecked(object parameter)
    {
        IsWinHelloChecked = true;
    }
    private void OnWinHelloUnchecked(object parameter)
    {
        IsWinHelloChecked = false;
    }
    /// <summary>
    /// ResetForm replaces this collection with a new one, while PopulateUserNameSuggestions clears
    /// and refills it in place.
    /// </summary>
    public ObservableCollection<UserNameSuggestionDto> UserNameSuggestions
    {
        get => _userNameSuggestions;
        set => SetProperty(ref _userNameSuggestions, value);
    }

    /// <summary>
    /// Load username for authentication
    /// </summary>
    private async Task LoadUserNameAsync()
    {
        // users.Any() combined with !users.Skip(1).Any() tests for exactly one user without
        // counting the whole sequence. A single user is shown as "name (org)". For example,
        // UserName "jdoe" and OrgName "Org A" become "jdoe (Org A)", and LoginAsync later cuts
        // this back at '(' to "jdoe".
        try
        {
            var users = await _userService.GetAllUsersAsync().ConfigureAwait(true);
            if (users.Any() && !users.Skip(1).Any())
            {
                UserName = users.First().UserName + " (" + users.First().OrgName + ")";
                OrgEmail = users.First().OrgEmail;
                UserId = users.First().UserId;
                // AuthTypeSingleUser is remembered so that the button, PIN and passcode handlers
                // can apply single-user passkey rules.
                AuthTypeSingleUser = users.First().AuthType;
            }
            else if (users == null || (users != null && users.Count() == 0))
            {
                OrgEmail = string.Empty;
            }
            if (users != null)
            {
                // Sorting by UserName fixes both the suggestion order and which user GetUserId
                // treats as the first.
                _users = users.OrderBy(u => u.UserName).ToList();
                PopulateUserNameSuggestions();
            }

        }
        catch (Exception ex)
        {
            UserName = string.Empty;
            // An earlier successful list is kept. Only a null list becomes empty, so that
            // LoginControlLoadedAsync can read _users.Count.
            _users ??= new List<UserModel>();
            _appLogger.LogError(ex, "Error at Load username");
        }
    }
    /// <summary>
    /// Login model to api
    /// </summary>
    public ICommand LoginCommand => _loginCommand ??= new AsyncRelayCommand(LoginAsync);
    private ICommand _loginCommand;

    /// <summary>
    /// Bound to each digit box. The parameter is the box name, Pass1 to Pass6, which
    /// PassChangedAsync casts to string.
    /// </summary>
    public ICommand PassChanged => _passChanged ??= new RelayCommand(OnPassChanged);
    private ICommand _passChanged;

    #region authentication
    /// <summary>
    /// Joins the digits and picks the username. On a dedicated device a WinHello user signs in by
    /// passkey and the method returns there. Otherwise it checks the internet connection, hashes
    /// the passcode, calls the service login, writes an audit entry and checks the app version.
    /// After a successful login it either stops for an outdated app, registers a passkey when the
    /// box is checked, or completes the sign-in and resets the form.
    /// </summary>
    private async Task LoginAsync()
    {
        var loggedInUser = default(UserModel);
        try
        {
            SetBusyState(true);
            SetPassword();
            // If nothing is selected or there is only one user, the name is the text before '(' in
            // UserName. For example, "jdoe (Org A)" gives "jdoe ", which is trimmed at the call.
            // Otherwise SelectedUser.UserName is used.
            if (SelectedUser == null || _users?.Count == 1)
            {
                username = GetTextBefore(UserName, '(');
            }
            else
            {
                username = SelectedUser.UserName;
            }
            string deviceName = DeviceHelper.GetDeviceType();
            if (deviceName == ResourceFile.Dedicated)
            {
                var selectedUser = await _userService.GetUserByUserNameAsync(username.Trim()).ConfigureAwait(true);
                if (selectedUser != null && selectedUser.AuthType == ResourceFile.WinHello && winHelloEnableButtonPressed == 0)
                {
                    if (await PerformPasskeyAuthenticationAsync(username.Trim(), selectedUser.Id, selectedUser.Email))
                    {
                        await SetWinHelloForUserAsync(selectedUser.Id);
                    }
                    // Busy is cleared and the method returns whether or not the passkey succeeded.
                    // On failure the authenticator's message is already in ErrorMessage.
                    SetBusyState(false);
                    return;
                }
                // Resetting the counter limits the skip of the passkey prompt to a single attempt.
                winHelloEnableButtonPressed = 0;
            }
            if (!await CheckInternet().ConfigureAwait(true))
            {
                ValidateLoginButton();
                SetBusyState(false);
                return;
            }
            // Only the SHA-256 hash of the joined passcode is passed to the user service.
            string encryptedPassword = SHA256Helper.ComputeSha256Hash(Password);
            string orgEmail = this.SelectedUser != null
                ? GetTextAfterParenthesis(this.SelectedUser.UserNameDisplayText)
                : null;

            ErrorMessage = string.Empty;
            loggedInUser = await _userService.LoginAsync(username.Trim(), encryptedPassword.Trim(), orgEmail).ConfigureAwait(true);
            if (loggedInUser != null)
            {
                _auditLogService.AddAuditLog(Services.Enums.Action.Login, "Successfully Logged In", Services.Enums.Status.Success, loggedInUser.UserName);
            }
            // The version check runs even when the login returned null, but its result is used
            // only after a successful login. Busy is cleared after both calls.
            var isAppLatestVersion = await CompareVersionAsync().ConfigureAwait(true);
            SetBusyState(false);
            if (loggedInUser == null)
            {
                return;
            }
            // In this branch no sign-in events are published. RemindmeLaterAsync repeats the
            // service login and completes the sign-in.
            if (!isAppLatestVersion)
            {
                ErrorMessage = string.Empty;
                IsUpdatedVersion = false;
            }
            else if (IsWinHelloChecked == true)
            {
                await RegisterWinHello();
                IsWinHelloChecked = false;
            }
            else
            {
                // Follows the same completion sequence as SetWinHelloForUserAsync, without the
                // repository updates, and then clears the form.
                PublishUserLogoutEvent(true);
                _applicationIdleService.InitializeIdleSession();
                if (UserNameSuggestions.Count > 0)
                {
                    displayText = UserNameSuggestions.FirstOrDefault(user => user.UserId == loggedInUser.UserId)?.UserNameDisplayText;
                }
                else
                {
                    displayText = OrgEmail;
                }
                if (displayText != null)
                {
                    GlobalVariables.SelectedUserDisplayText = displayText;
                    ChangeHeaderProfile(loggedInUser.UserId, displayText);
                }
                SetMaxSessionTimer();
                ResetForm();
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            SetBusyState(false);
            // Only the exception message is logged, not the exception object.
            _appLogger.LogError("Error at Login: {Message}", ex.Message);

        }
    }

    /// <summary>
    /// The payload is the logged-in state. It is true after a sign-in and false when the max
    /// session timer ends.
    /// </summary>
    private void PublishUserLogoutEvent(bool isLoggedIn)
    {
        _eventAggregator.GetEvent<UserLogoutEvent>().Publish(isLoggedIn);
    }
    /// <summary>
    /// Requests the login page again, carrying the current version state and skipping the version
    /// page.
    /// </summary>
    private void ReloadLoginPage()
    {
        var data = new PageReloadEventData
        {
            AppPage = AppPage.Login,
            IsAppLatestVersion = IsAppLatestVersion,
            IsVersionPageSkip = true
        };
        _eventAggregator.GetEvent<PageReloadEvent>().Publish(data);
    }
    /// <summary>
    /// Moves to the authentication page with a greeting. For example, userProfile "jdoe (Org A)"
    /// becomes "Hello jdoe (Org A)," and the raw text is used as the tooltip.
    /// </summary>
    private void ChangeHeaderProfile(int userId, string userProfile)
    {
        ErrorMessage = string.Empty;
        var data = new PageReloadEventData
        {
            UserId = userId,
            AppPage = AppPage.Authentication,
            IsLoggedIn = true,
            UserProfile = "Hello " + userProfile + ",",
            IsAppLatestVersion = IsAppLatestVersion,
            IsVersionPageSkip = true,
            OrgEmailTooltip = userProfile
        };
        _eventAggregator.GetEvent<PageReloadEvent>().Publish(data);
    }
    #endregion authentication
    /// <summary>
    /// Recieves Commands for the events
    /// </summary>
    public ICommand BackSpaceCommand => _backSpaceCommand ??= new RelayCommand(l => OnBackSpace(l));
    private ICommand _backSpaceCommand;

    /// <summary>
    /// Recieves Commands for the events
    /// </summary>
    public ICommand ShowHidePasswordCommand => _showHidePasswordCommand ??= new RelayCommand(l => ToggleShowHidePassword());
    private ICommand _showHidePasswordCommand;

    /// <summary>
    /// Recieves Commands for the events
    /// </summary>
    public ICommand SpacebarToOpenDropdownCommand => _spacebarToOpenDropdownCommand ??= new RelayCommand(l => OpenDropdownOnSpacebar());
    private ICommand _spacebarToOpenDropdownCommand;

    public ICommand LeftKeyPressedCommand => _leftKeyPressedCommand ??= new RelayCommand(l => PasscodeViewModelBase.LeftKeyPressed());
    private ICommand _leftKeyPressedCommand;
    public ICommand RightKeyPressedCommand => _rightKeyPressedCommand ??= new RelayCommand(l => PasscodeViewModelBase.RightKeyPressed());
    private ICommand _rightKeyPressedCommand;
    private ICommand _remindmeLaterCommand;

    private void OpenDropdownOnSpacebar()
    {
        IsSpaceBarPressed = true;
    }
    /// <summary>
    /// Swaps the icon and which of the two password boxes is visible. The current icon decides the
    /// direction.
    /// </summary>
    private void ToggleShowHidePassword()
    {
        if (ShowHidePasswordImageSource == HideimageSource)
        {
            ShowHidePasswordImageSource = ShowPcodeImageSource;
            IsTextPasswordVisible = true;
            IsPasswordVisible = false;
        }
        else
        {
            ShowHidePasswordImageSource = HideimageSource;
            IsTextPasswordVisible = false;
            IsPasswordVisible = true;
        }
    }
    /// <summary>
    /// This override is async void, so the catch keeps exceptions from escaping onto the
    /// synchronization context. The order is: base handling, then the logout status update, then
    /// the logged-out event, then the reload of the login page.
    /// </summary>
    async protected override void MaxSessionTimerStopEvent()
    {
        try
        {
            base.MaxSessionTimerStopEvent();
            await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);
            PublishUserLogoutEvent(false);
            ReloadLoginPage();
        }
        catch (Exception ex)
        {
            _appLogger.LogError(ex, "Error at MaxSessionTimerStopEvent occurs");
        }
    }

    #region Dropdown Click & Value Selection
    /// <summary>
    /// Rebuilds the suggestions from _users on every text change. The typed text is not passed to
    /// the builder.
    /// </summary>
    public ICommand UserNameChanged => _usernameChanged ??= new RelayCommand(l => PopulateUserNameSuggestions());
    private ICommand _usernameChanged;

    /// <summary>
    /// Lets the user continue after a successful login that LoginAsync stopped for an outdated app
    /// version.
    /// </summary>
    public ICommand RemindmeLaterCommand => _remindmeLaterCommand ??= new AsyncRelayCommand(async () => await RemindmeLaterAsync());

    public ICommand UserNameDropdownSelectionChanged => _userNameDropdownSelectionChanged ??= new RelayCommand(l => OnUserNameDropdownChanged());
    private ICommand _userNameDropdownSelectionChanged;

    /// <summary>
    /// On drop down selection changed the passcode is cleared
    /// </summary>
    private async Task UserNameDropdownChanged()
    {
        ErrorMessage = string.Empty;
        ClearPasscode();

        if (DeviceHelper.GetDeviceType() == ResourceFile.Dedicated)
        {
            if (this.SelectedUser != null && this.SelectedUser.AuthType == ResourceFile.WinHello)
            {
                // An empty result means passkeys are supported. Any text is shown as the error and
                // stops the method.
                string winHelloAvailability = await PassKeyHelper.ValidatePasskeySupportAsync();
                ErrorMessage = winHelloAvailability;
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    return;
                }
                IsSubmitBtnEnable = true; //Enable login button;
                PinVisibility = false;
                ShowCheckboxforWinHello = false;
            }
            else if (this._users?.Count == 1 && AuthTypeSingleUser == ResourceFile.WinHello)
            {
                string winHelloAvailability = await PassKeyHelper.ValidatePasskeySupportAsync();
                ErrorMessage = winHelloAvailability;
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    return;
                }
                IsSubmitBtnEnable = true; //Enable login button;
                PinVisibility = false;
                ShowCheckboxforWinHello = false;
            }
            else
            {
                PinVisibility = true;
                await CheckWinHelloRequired().ConfigureAwait(true);
            }
        }
        else if (SelectedUser != null && SelectedUser.AuthType == ResourceFile.WinHello)
        {
            ErrorMessage = ResourceFile.Error_PasskeyNotSupportedApp;
        }
        else
        {
            ErrorMessage = string.Empty;
            PinVisibility = true;
        }

        // In text box mode the dropdown is kept closed and hidden; otherwise it is opened.
        if (IsUserTextBoxEnabled == true)
        {
            IsUserNameDropDownOpen = false;
            DropDownVisibility = false;
        }
        else
        {
            IsUserNameDropDownOpen = true;
            DropDownVisibility = true;
        }
    }

    /// <summary>
    /// async void wrapper, so that property setters, commands and the constructor can start the
    /// async logic. The catch shows and logs failures, which would otherwise escape the unawaited
    /// call.
    /// </summary>
    private async void OnUserNameDropdownChanged()
    {
        try
        {
            await UserNameDropdownChanged().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            _appLogger.LogError(ex, "Error at UserNameDropdownChanged");
        }
    }

    /// <summary>
    /// Refills the existing collection in place and always shows the dropdown afterwards.
    /// </summary>
    private void PopulateUserNameSuggestions()
    {
        UserNameSuggestions.Clear();
        foreach (var suggestion in UserNameSuggestionBuilder.BuildSuggestions(_users))
        {
            UserNameSuggestions.Add(suggestion);
        }
        DropDownVisibility = true;
    }

    #endregion

    /// <summary>
    /// Loading users after successfull api call
    /// </summary>
    public ICommand LoginControlLoaded => _loginControlLoaded ??= new AsyncRelayCommand(async () => await LoginControlLoadedAsync());
    private ICommand _loginControlLoaded;

    /// <summary>
    /// Repeats the service login without a version check or audit entry, then completes the sign-in
    /// like LoginAsync. Password is not rebuilt here, so it uses the value last joined by
    /// SetPassword.
    /// </summary>
    public async Task RemindmeLaterAsync()
    {
        try
        {
            SetBusyState(true);
            string encryptedPassword = SHA256Helper.ComputeSha256Hash(Password);
            if (SelectedUser == null || _users?.Count == 1)
            {
                username = GetTextBefore(UserName, '(');
            }
            else
            {
                username = SelectedUser.UserName;
            }
            string orgEmail = SelectedUser != null
                ? GetTextAfterParenthesis(SelectedUser.UserNameDisplayText)
                : null;

            var loggedInUser = await _userService.LoginAsync(username.Trim(), encryptedPassword.Trim(), orgEmail).ConfigureAwait(true);
            SetBusyState(false);
            PublishUserLogoutEvent(true);
            _applicationIdleService.InitializeIdleSession();
            if (UserNameSuggestions.Count > 0)
            {
                displayText = UserNameSuggestions.FirstOrDefault(user => user.UserId == loggedInUser.UserId)?.UserNameDisplayText;
            }
            else
            {
                displayText = OrgEmail;
            }
            if (displayText != null)
            {
                GlobalVariables.SelectedUserDisplayText = displayText;
                ChangeHeaderProfile(loggedInUser.UserId, displayText);
            }
            SetMaxSessionTimer();
            ResetForm();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            SetBusyState(false);
            _appLogger.LogError(ex, "Error at Remind me later clicks");
        }
    }

    /// <summary>
    /// Removes users from the database that no longer exist on the server.
    /// </summary>
    private async Task RemoveNonExistingUsersAsync()
    {
        if (!await CheckInternet())
        {
            return;
        }
        try
        {
            ErrorMessage = string.Empty;
            SetBusyState(true);
            var removeUserResponse = await _userService.GetAllNonExistingUsersFromDBAsync().ConfigureAwait(true);

            if (removeUserResponse?.NonExistingUsers?.UserToDelete != null)
            {
                foreach (var userToDelete in removeUserResponse.NonExistingUsers.UserToDelete)
                {
                    var existingUser = await _userService.GetUserByZidAsync(userToDelete.ZID).ConfigureAwait(true);
                    if (existingUser != null)
                    {
                        await _userRepository.RemoveUserAsync(existingUser).ConfigureAwait(true);
                    }
                }
            }
            SetBusyState(false);
        }

        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            SetBusyState(false);
            _appLogger.LogError(ex, "Error occurred while removing non-existing users from database");
        }
    }

    #region Key Logic (Password Reset & Dropdown Toggle)
    /// <summary>
    /// Clears the form first. Setting SelectedUser inside ResetForm also runs the dropdown logic.
    /// When offline, it only loads users and skips the cleanup, text box, PIN and checkbox setup.
    /// When online, it removes stale users, marks the version as current, loads users and then
    /// configures the inputs.
    /// </summary>
    private async Task LoginControlLoadedAsync()
    {
        SetBusyState(true);
        ResetForm(); // Reset the form when the control is loaded
        IsComboLoading = false;
        if (!await CheckInternet())
        {
            SetBusyState(false);
            IsComboLoading = true;
            await LoadUserNameAsync().ConfigureAwait(true);
            return;
        }

        ErrorMessage = string.Empty;
        await RemoveNonExistingUsersAsync();
        IsUpdatedVersion = true;
        await LoadUserNameAsync().ConfigureAwait(true);

        // The text box is used when there are zero users or one user, and the dropdown otherwise.
        // This needs _users to be set, which LoadUserNameAsync does, to an empty list when it
        // fails before any load succeeded.
        IsUserTextBoxEnabled = _users.Count == 1 || !_users.Any(); // If no user, allow typing
        DropDownVisibility = !IsUserTextBoxEnabled;

        //If there's only 1 user, show PIN only if AuthType is not passkey; enable Login button only for passkey.
        if (DeviceHelper.GetDeviceType() == ResourceFile.Dedicated)
        {
            // On a dedicated device, a single PIN user sees the PIN boxes and a single WinHello
            // user gets an enabled button. With three users, for example, both stay false until a
            // selection is made.
            PinVisibility = _users.Count == 1 && AuthTypeSingleUser != ResourceFile.WinHello;
            IsSubmitBtnEnable = _users.Count == 1 && AuthTypeSingleUser == ResourceFile.WinHello;
        }
        UpdateChooseUserText();

        SetBusyState(false);
        IsComboLoading = true;
        // The opt-in checkbox is evaluated last, after PinVisibility has its final value.
        if (DeviceHelper.GetDeviceType() == ResourceFile.Dedicated)
        {
            await CheckWinHelloRequired().ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Label for the user field. It uses the plain user label in text box mode and the choose-user
    /// label in dropdown mode.
    /// </summary>
    private void UpdateChooseUserText()
    {
        ChooseUserText = IsUserTextBoxEnabled ? ResourceFile.Label_User : ResourceFile.Label_ChooseUser;
    }

    /// <summary>
    /// With no real selection (null or UserId 0), the opt-in checkbox follows PIN visibility on a
    /// dedicated device. With a selection, the stored user is fetched again and the box is offered
    /// only for PinEntry or a blank auth type. A missing user raises UserException, whose message
    /// is shown.
    /// </summary>
    private async Task CheckWinHelloRequired()
    {
        try
        {
            if (SelectedUser == null || SelectedUser.UserId == 0)
            {
                var deviceType = DeviceHelper.GetDeviceType();
                ShowCheckboxforWinHello = deviceType == ResourceFile.Dedicated && PinVisibility;
            }
            else
            {
                var user = await _userService.GetUserByUserIdAsync(SelectedUser.UserId).ConfigureAwait(true)
                    ?? throw new UserException(ResourceFile.Error_NoUserFound);

                var deviceType = DeviceHelper.GetDeviceType();
                ShowCheckboxforWinHello = deviceType == ResourceFile.Dedicated &&
                                          (user.AuthType == ResourceFile.PinEntry || string.IsNullOrWhiteSpace(user.AuthType));
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            _appLogger.LogError(ex, "Error at CheckWinHelloRequired");
        }
    }
    #endregion

    /// <summary>
    /// With no selection or a single user, it returns the first user in the sorted list; otherwise
    /// it returns the selected user's id.
    /// </summary>
    private int GetUserId()
    {
        var firstUser = _users?.FirstOrDefault();
        if (SelectedUser == null || _users?.Count == 1)
        {
            return firstUser.UserId;
        }
        return SelectedUser.UserId;
    }

    /// <summary>
    /// Only the email is sent to the authenticator. The result's error message always replaces
    /// ErrorMessage, including on success.
    /// </summary>
    private async Task<bool> PerformPasskeyAuthenticationAsync(string userName, int userId, string email)
    {
        var result = await _passkeyAuthenticator.AuthenticateAsync(email);
        ErrorMessage = result.ErrorMessage;
        return result.Success;
    }
    private ICommand _checkBoxCheckedCommand;
    private ICommand _checkBoxUnCheckedCommand;

    /// <summary>
    /// Needs at least one loaded user. It fetches the stored entity for GetUserId and registers a
    /// passkey for it. On success it hides the checkbox and the PIN and shows the popup that
    /// AfterWinHelloProceedCommand closes.
    /// </summary>
    private async Task RegisterWinHello()
    {
        try
        {
            SetBusyState(true);
            if (_users == null || !_users.Any())
            {
                throw new UserException(ResourceFile.Error_NoUserFound);
            }
            var userEntity = await _userService.GetUserByUserIdEntityAsync(GetUserId()).ConfigureAwait(true)
                ?? throw new UserException(ResourceFile.Error_NoUserFound);
            var result = await _passkeyAuthenticator.RegisterAsync(userEntity);
            if (!result.Success)
            {
                ErrorMessage = result.ErrorMessage;
                SetBusyState(false);
                return;
            }
            else
            {
                ErrorMessage = string.Empty;
                ShowCheckboxforWinHello = false;
                PinVisibility = false;
                SetBusyState(false);
                IsWinHelloPopupVisible = true;
            }

        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            SetBusyState(false);
            _appLogger.LogError(ex, "Error at RegisterWinHello clicks");
        }
    }

    /// <summary>
    /// True means the app is current. LoginAsync stops before sign-in when it is false.
    /// </summary>
    public Task<bool> CompareVersionAsync()
    {
        return EvaluateAppVersionAsync(_validationService);
    }

    /// <summary>
    /// string.Join with an empty separator treats null as empty. For example, "1", "2" and four
    /// nulls give "12", so Password is never null after this call.
    /// </summary>
    public void SetPassword()
    {
        Password = string.Join("", Pass1, Pass2, Pass3, Pass4, Pass5, Pass6);
    }

    /// <summary>
    /// Clears the digit boxes only. Password keeps its last joined value until SetPassword runs
    /// again.
    /// </summary>
    private void ClearPasscode()
    {
        Pass1 = string.Empty;
        Pass2 = string.Empty;
        Pass3 = string.Empty;
        Pass4 = string.Empty;
        Pass5 = string.Empty;
        Pass6 = string.Empty;
    }

    /// <summary>
    /// Rejoins the digits and then enables the button if any case holds: a single WinHello user;
    /// six digits plus a username; or, on a dedicated device, a selected WinHello user or a
    /// selected PIN or blank auth user with six digits. For example, UserName "jdoe" with digits 1
    /// to 6 enables it on any device.
    /// </summary>
    private void ValidateLoginButton()
    {
        SetPassword();
        IsSubmitBtnEnable = (_users?.Count == 1 && AuthTypeSingleUser == ResourceFile.WinHello)
            || (Password.Trim().Length == 6 && !string.IsNullOrEmpty(UserName))
            || (SelectedUser != null && DeviceHelper.GetDeviceType() == ResourceFile.Dedicated && SelectedUser.AuthType == ResourceFile.WinHello)
            || (SelectedUser != null && DeviceHelper.GetDeviceType() == ResourceFile.Dedicated && SelectedUser.AuthType == ResourceFile.PinEntry && Password.Trim().Length == 6)
            || (SelectedUser != null && DeviceHelper.GetDeviceType() == ResourceFile.Dedicated && string.IsNullOrWhiteSpace(SelectedUser.AuthType) && Password.Trim().Length == 6);
    }

    /// <summary>
    /// async void wrapper for the relay command. The catch shows and logs errors from the passcode
    /// handling and the login it can start.
    /// </summary>
    private async void OnPassChanged(object cmd)
    {
        try
        {
            await PassChangedAsync(cmd);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            _appLogger.LogError(ex, "Error at Passchanged");
        }
    }

    /// <summary>
    /// Passkey users and an empty user list skip digit handling. A filled box enables the next box
    /// and moves focus forward. Emptying a box disables the next one only when that one is empty
    /// too. Non-digit input is cleared and returns before any focus move. New input in Pass6 starts
    /// LoginAsync.
    /// </summary>
    private async Task PassChangedAsync(object name)
    {
        string currentControlName = (string)name;
        bool isPassKeyFocused = false; // Track if focus should move
        if (AuthTypeSingleUser == ResourceFile.WinHello)
        {
            ErrorMessage = ResourceFile.Error_Passkey_doesnotsupport;
        }

        // && binds tighter than ||, so the conditions are a selected WinHello user, a single
        // WinHello user, or no loaded users.
        if (SelectedUser != null && SelectedUser.AuthType == ResourceFile.WinHello || AuthTypeSingleUser == ResourceFile.WinHello || _users.Count == 0)
        {
            //this is passkey, dont do anything
            return;
        }

        ValidateLoginButton();
        switch (currentControlName)
        {
            case "Pass1":
                if (!string.IsNullOrEmpty(Pass1))
                {
                    isPassKeyFocused = true;
                    IsEnabledPass2 = true;
                }
                else if (string.IsNullOrEmpty(Pass2))
                {
                    IsEnabledPass2 = false;
                    isPassKeyFocused = false;
                }
                // The pattern also matches an empty string, so an emptied box passes. Input such
                // as "a" is cleared, and the method returns without moving focus.
                if (!regex.IsMatch(Pass1))
                {
                    Pass1 = string.Empty;
                    return;
                }
                break;
            case "Pass2":
                if (!string.IsNullOrEmpty(Pass2))
                {
                    isPassKeyFocused = true;
                    IsEnabledPass3 = true;
                }
                else if (string.IsNullOrEmpty(Pass3))
                {
                    IsEnabledPass3 = false;
                    isPassKeyFocused = false;
                }
                if (!regex.IsMatch(Pass2))
                {
                    Pass2 = string.Empty;
                    return;
                }
                break;
            case "Pass3":
                if (!string.IsNullOrEmpty(Pass3))
                {
                    isPassKeyFocused = true;
                    IsEnabledPass4 = true;
                }
                else if (string.IsNullOrEmpty(Pass4))
                {
                    IsEnabledPass4 = false;
                    isPassKeyFocused = false;
                }
                if (!regex.IsMatch(Pass3))
                {
                    Pass3 = string.Empty;
                    return;
                }
                break;
            case "Pass4":
                if (!string.IsNullOrEmpty(Pass4))
                {
                    isPassKeyFocused = true;
                    IsEnabledPass5 = true;
                }
                else if (string.IsNullOrEmpty(Pass5))
                {
                    IsEnabledPass5 = false;
                    isPassKeyFocused = false;
                }
                if (!regex.IsMatch(Pass4))
                {
                    Pass4 = string.Empty;
                    return;
                }
                break;
            case "Pass5":
                if (!string.IsNullOrEmpty(Pass5))
                {
                    isPassKeyFocused = true;
                    IsEnabledPass6 = true;
                }
                else if (string.IsNullOrEmpty(Pass6))
                {
                    IsEnabledPass6 = false;
                    isPassKeyFocused = false;
                }
                if (!regex.IsMatch(Pass5))
                {
                    Pass5 = string.Empty;
                    return;
                }
                break;
            case "Pass6":
                if (!regex.IsMatch(Pass6))
                {
                    Pass6 = string.Empty;
                }
                else if (Pass6.Length < previousPass6.Length)
                {
                    previousPass6 = Pass6; // Update previousPass6 on backspace
                }
                else
                {
                    previousPass6 = Pass6; // Update previousPass6 on normal typing
                    // The button is disabled before the login is awaited, so it cannot be clicked
                    // again during the attempt.
                    IsSubmitBtnEnable = false;
                    await LoginAsync();
                }
                break;
        }

        // Set focus only if needed
        if (isPassKeyFocused)
        {
            // Keyboard.FocusedElement is the box with keyboard focus. MoveFocus with Next goes to
            // the next element in tab order.
            if (Keyboard.FocusedElement is UIElement element)
            {
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }

    /// <summary>
    /// Returns the text before the first separator. For example, "jdoe (Org A)" with '(' gives
    /// "jdoe ". Text without the separator, and null or empty text, is returned unchanged.
    /// </summary>
    private static string GetTextBefore(string text, char separator)
    {
        if (!string.IsNullOrEmpty(text))
        {
            int index = text.IndexOf(separator);
            if (index >= 0)
            {
                return text.Substring(0, index);
            }
        }
        return text;
    }

    /// <summary>
    /// The lazy group captures up to the first ')'. For example, "a (b) (c)" gives "b". Without
    /// parentheses it returns null.
    /// </summary>
    private static string GetTextAfterParenthesis(string text)
    {
        string pattern = "\\((.*?)\\)";
        Match match = Regex.Match(text, pattern);
        if (match.Success)
        {
            return match.Groups[1].Value;
        }
        return null;
    }

    /// <summary>
    /// Assigning SelectedUser goes through its setter, so the dropdown logic runs again. Clearing
    /// AuthTypeSingleUser ends the single-user passkey rules until the next load. Password itself
    /// is not cleared here.
    /// </summary>
    public override void ResetForm()
    {
        SelectedUser = new UserNameSuggestionDto();
        UserNameSuggestions = new ObservableCollection<UserNameSuggestionDto>();
        Pass1 = string.Empty;
        Pass2 = string.Empty;
        Pass3 = string.Empty;
        Pass4 = string.Empty;
        Pass5 = string.Empty;
        Pass6 = string.Empty;
        UserName = string.Empty;
        ErrorMessage = string.Empty;
        AuthTypeSingleUser = string.Empty;

    }

    /// <summary>
    /// Backspace in a filled box clears that box and keeps focus. In an empty box it clears the
    /// previous box and moves focus back. Pass1 is always cleared, and each case clears the error.
    /// </summary>
    private void OnBackSpace(object name)
    {
        string currentControlName = (string)name;
        bool shouldMoveFocus = false;
        switch (currentControlName)
        {
            case "Pass1":
                Pass1 = string.Empty;
                ErrorMessage = string.Empty;
                break;
            case "Pass2":
                if (!string.IsNullOrEmpty(Pass2))
                {
                    Pass2 = string.Empty;
                    shouldMoveFocus = false;
                }
                else
                {
                    shouldMoveFocus = true;
                    Pass1 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
            case "Pass3":
                if (!string.IsNullOrEmpty(Pass3))
                {
                    Pass3 = string.Empty;
                    shouldMoveFocus = false;
                }
                else
                {
                    shouldMoveFocus = true;
                    Pass2 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
            case "Pass4":
                if (!string.IsNullOrEmpty(Pass4))
                {
                    Pass4 = string.Empty;
                    shouldMoveFocus = false;
                }
                else
                {
                    shouldMoveFocus = true;
                    Pass3 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
            case "Pass5":
                if (!string.IsNullOrEmpty(Pass5))
                {
                    Pass5 = string.Empty;
                    shouldMoveFocus = false;
                }
                else
                {
                    shouldMoveFocus = true;
                    Pass4 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
            case "Pass6":
                if (!string.IsNullOrEmpty(Pass6))
                {
                    Pass6 = string.Empty;
                    shouldMoveFocus = false;
                }
                else
                {
                    shouldMoveFocus = true;
                    Pass5 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
        }
        if (shouldMoveFocus == true)
        {
            if (Keyboard.FocusedElement is UIElement element)
            {
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }
    }

    /// <summary>
    /// Digits-only pattern that also accepts an empty string. One static instance is shared by all
    /// instances of the view model.
    /// </summary>
    static readonly Regex regex = new Regex("^[0-9]*$");
}
