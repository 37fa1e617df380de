/*
 * Runs the login page. It loads the locally stored users, turns them into username suggestions,
 * collects a six-digit PIN typed into six one-character boxes, and signs the user in. Sign-in is
 * either a hashed PIN sent to the user service or, on dedicated devices, a Windows Hello key
 * credential checked by challenge and signature. LoadLoginScreen fills the shared _users list,
 * which the suggestion, PIN, submit-button and login handlers all read, so it must run first.
 * Pass1 to Pass6 are joined by SetPassword into Password. A successful sign-in publishes a login
 * event and a page-reload event through the event aggregator, starts the idle session and the
 * max-session timer, and usually resets the form.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Pages.Login.Dto;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Exceptions;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Windows.Security.Credentials;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

namespace Solviren.App.Desktop.Pages.Login
{
    /// <summary>
    /// Login page View Model Class
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private string _userName;
        private string _password;
        private string _pass1;
        private string _pass2;
        private string _pass3;
        private string _pass4;
        private string _pass5;
        private string _pass6;
        /// <summary>
        /// Matches strings made only of the digits 0-9, including the empty string. "7" passes, "a"
        /// and "7a" fail, and a cleared box ("") still passes.
        /// </summary>
        private static readonly Regex regex = new Regex("^[0-9]*$");
        /// <summary>
        /// Set to nonzero by AfterWinHelloProceedAsync and read by LoginAsync. While it is nonzero,
        /// LoginAsync skips the Windows Hello challenge for a WinHello user, and it resets the
        /// counter to zero on dedicated devices.
        /// </summary>
        private int winHelloEnableButtonPressed = 0;
        /// <summary>
        /// Login name resolved by LoginAsync or RemindmeLaterAsync for the current attempt, before
        /// trimming.
        /// </summary>
        private string username;
        /// <summary>
        /// Label of the signed-in user that is passed to PerformPageRedirect and GlobalVariables.
        /// </summary>
        private string displayText;
        private bool _isUserTextBoxEnabled;
        /// <summary>
        /// Rebuilt in place by LoadUsernameSuggestions; ResetForm swaps in a new instance instead.
        /// </summary>
        private ObservableCollection<Dto.UserNameSuggestionDto> _userNameSuggestions = new();
        private UserNameSuggestionDto _selectedUser;
        private bool _isUserNameDropDownOpen;
        private bool _isSpaceBarPressed;
        private bool _dropDownVisibility;
        /// <summary>
        /// Stays null until LoadUserNameAsync first succeeds or fails. After that it holds the
        /// stored users sorted by UserName.
        /// </summary>
        private List<UserModel> _users;
        private ICommand _loginCommand;
        private ICommand _passChanged;
        private ICommand _backSpaceCommand;
        private ICommand _usernameChanged;

        private ICommand _userNameDropdownSelectionChanged;
        private ICommand _loginControlLoaded;
        private ICommand _showHidePasswordCommand;
        private ICommand _spacebarToOpenDropdownCommand;
        private readonly IEventAggregator _eventAggregator;
        private readonly IValidationService _validationService;
        private readonly IUserService _userService;
        private readonly ILogger _appLogger;
        private readonly IApplicationIdleService _applicationIdleService;
        private readonly IAuditLogService _auditLogService;
        private readonly IUserRepository _userRepository;
        private string _orgEmail;
        private string _chooseUserText;
        private bool _pinVisibility;
        private ICommand _afterWinHelloProceedCommand;
        private ICommand _checkBoxCheckedCommand;
        private ICommand _checkBoxUnCheckedCommand;
        private ICommand _leftKeyPressedCommand;
        private ICommand _rightKeyPressedCommand;
        private ICommand _remindmeLaterCommand;
        /// <summary>
        /// Last seen value of the sixth PIN box. It lets Passchanged tell a new digit, which
        /// triggers login, from a deletion, which must not.
        /// </summary>
        private string previousPass6 = string.Empty;

        #region Constructors

        /// <summary>
        /// Parameter less constructor
        /// </summary>
        public LoginViewModel()
        {
        }

        /// <summary>
        /// Injectable Constructor for Dependency Injection
        /// </summary>
        public LoginViewModel(IUserService userService, IEventAggregator eventAggregator, ILoggerFactory logfactory, IAuditLogService auditLogService, IValidationService validationService, IUserRepository userRepository, IApplicationIdleService applicationIdleService)
        {
            ImageSource = @"\Image\Login-Icon.png";
            ActiveImageSource = @"\Image\active_login.png";
            ShowPcodeImageSource = @"\Image\Passcode-show.ico";
            HideimageSource = @"\Image\Passcode-hide.ico";
            WarningImageSource = @"\Image\Warning-Icon.png";
            WarningYellowImageSource = @"\Image\Warning-Icon1.png";
            SuccessImageSource = @"\Image\Vector.png";
            MinVersionImageSource = @"\Image\MinVersion.png";
            LatestVersionImageSource = @"\Image\LatestVersion.png";
            _auditLogService = auditLogService;
            _userService = userService;
            _eventAggregator = eventAggregator;
            _validationService = validationService;
            _userRepository = userRepository;
            _appLogger = logfactory.CreateLogger(typeof(LoginViewModel));
            // Assigned before the command wiring and dropdown setup below.
            SetBusyState(false);
            Name = ResourceFile.Menu_UserLogin;
            // The pair below starts the PIN masked. ShowHidePassword decides the current state by
            // comparing ShowHidePasswordImageSource with HideimageSource, so the image and the
            // visibility flags must start in step.
            ShowHidePasswordImageSource = HideimageSource;
            IsPasswordVisible = true;
            // Runs with SelectedUser and _users still null. On a dedicated device it therefore
            // takes the PIN branch. The call is async void and is not awaited, so the constructor
            // finishes before any passkey check completes.
            UserNameDropdownChanged();
            _applicationIdleService = applicationIdleService;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The login name shown in the user box. With a single stored user it holds "name (org)",
        /// which the login methods cut back to the name.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                SetProperty(ref _userName, value);
                // Every change to the name recomputes whether the submit button is enabled.
                EnableSubmitButton();
            }
        }

        public string OrgEmail
        {
            get { return _orgEmail; }
            set { SetProperty(ref _orgEmail, value); }
        }

        /// <summary>
        /// Written only through SetPassword, which concatenates the six boxes. Callers must run
        /// SetPassword before reading it.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public string ChooseUserText
        {
            get { return _chooseUserText; }
            set { SetProperty(ref _chooseUserText, value); }
        }

        /// <summary>
        /// One of six single-digit PIN boxes. Passchanged keeps each one either empty or numeric.
        /// </summary>
        public string Pass1
        {
            get { return _pass1; }
            set { SetProperty(ref _pass1, value); }
        }

        public string Pass2
        {
            get { return _pass2; }
            set { SetProperty(ref _pass2, value); }
        }

        public string Pass3
        {
            get { return _pass3; }
            set { SetProperty(ref _pass3, value); }
        }

        public string Pass4
        {
            get { return _pass4; }
            set { SetProperty(ref _pass4, value); }
        }

        public string Pass5
        {
            get { return _pass5; }
            set { SetProperty(ref _pass5, value); }
        }

        /// <summary>
        /// A change here can start LoginAsync automatically through Passchanged once the sixth
        /// digit is typed.
        /// </summary>
        public string Pass6
        {
            get { return _pass6; }
            set
            {
                SetProperty(ref _pass6, value);
            }
        }

        public bool IsUserTextBoxEnabled
        {
            get
            {
                return _isUserTextBoxEnabled;
            }

            set
            {
                SetProperty(ref _isUserTextBoxEnabled, value);
            }
        }

        public bool IsUserNameDropDownOpen
        {
            get
            {
                return _isUserNameDropDownOpen;
            }

            set
            {
                SetProperty(ref _isUserNameDropDownOpen, value);
            }
        }

        public bool IsSpaceBarPressed
        {
            get
            {
                return _isSpaceBarPressed;
            }

            set
            {
                SetProperty(ref _isSpaceBarPressed, value);
            }
        }

        public bool DropDownVisibility
        {
            get
            {
                return _dropDownVisibility;
            }
            set
            {
                SetProperty(ref _dropDownVisibility, value);
            }
        }

        public bool PinVisibility
        {
            get
            {
                return _pinVisibility;
            }
            set
            {
                SetProperty(ref _pinVisibility, value);
            }
        }

        /// <summary>
        /// Selecting a suggestion re-runs the dropdown logic and, if the entry has a name, copies
        /// that name into UserName.
        /// </summary>
        public UserNameSuggestionDto SelectedUser
        {
            get
            {
                return _selectedUser;
            }

            set
            {
                // The field is set before UserNameDropdownChanged runs because that method reads
                // SelectedUser. SetProperty is not used, so the change is raised by hand at the
                // end.
                _selectedUser = value;
                UserNameDropdownChanged();
                // An empty DTO, as assigned by ResetForm, leaves UserName untouched.
                if (_selectedUser != null && !string.IsNullOrEmpty(_selectedUser.UserName))
                {
                    UserName = _selectedUser.UserName;
                }
                OnPropertyChanged(nameof(SelectedUser));
            }
        }

        public ICommand AfterWinHelloProceedCommand
        {
            get
            {
                if (_afterWinHelloProceedCommand == null)
                {
                    // The returned task is discarded, so the command returns as soon as the
                    // proceed flow starts.
                    _afterWinHelloProceedCommand = new RelayCommand((x) => _ = AfterWinHelloProceedAsync(x));
                }
                return _afterWinHelloProceedCommand;
            }
        }

        /// <summary>
        /// Sets IsWinHelloChecked. LoginAsync reads it after a PIN login to decide whether to
        /// register Windows Hello instead of redirecting.
        /// </summary>
        public ICommand CheckBoxCheckedCommand
        {
            get
            {
                if (_checkBoxCheckedCommand == null)
                {
                    _checkBoxCheckedCommand = new RelayCommand((x) => WinHelloEnableAsync(x));
                }
                return _checkBoxCheckedCommand;
            }
        }

        public ICommand CheckBoxUnCheckedCommand
        {
            get
            {
                if (_checkBoxUnCheckedCommand == null)
                {
                    _checkBoxUnCheckedCommand = new RelayCommand((x) => WinHelloDisableAsync(x));
                }
                return _checkBoxUnCheckedCommand;
            }
        }

        /// <summary>
        /// Clears the Windows Hello opt-in flag when its checkbox is unchecked.
        /// </summary>
        private void WinHelloDisableAsync(object x)
        {
            IsWinHelloChecked = false;
        }

        public ObservableCollection<Dto.UserNameSuggestionDto> UserNameSuggestions
        {
            get
            {
                return _userNameSuggestions;
            }

            set
            {
                SetProperty(ref _userNameSuggestions, value);
            }
        }
        /// <summary>
        /// Runs the full PIN or Windows Hello login path.
        /// </summary>
        public ICommand LoginCommand => _loginCommand ?? (_loginCommand = new AsyncRelayCommand(async () =>
        {
            await LoginAsync();
        }));
        #endregion

        #region Commands

        /// <summary>
        /// The command parameter is the name of the box that changed ("Pass1" to "Pass6"). The
        /// async lambda runs as a fire-and-forget handler.
        /// </summary>
        public ICommand PassChanged =>
           _passChanged ?? (_passChanged = new RelayCommand(async (cmd) =>
           {
               await Passchanged(cmd);
           }));

        /// <summary>
        /// The parameter is the name of the box where Backspace was pressed, cast to string by
        /// BackSpacePressed.
        /// </summary>
        public ICommand BackSpaceCommand
        {
            get
            {
                return _backSpaceCommand ?? (_backSpaceCommand = new RelayCommand(x =>
                {
                    BackSpacePressed(x);
                }));
            }
        }

        public ICommand ShowHidePasswordCommand =>
            _showHidePasswordCommand ?? (_showHidePasswordCommand = new RelayCommand((cmd) =>
            {
                ShowHidePassword();
            }));

        public ICommand SpacebarToOpenDropdownCommand =>
            _spacebarToOpenDropdownCommand ?? (_spacebarToOpenDropdownCommand = new RelayCommand((cmd) =>
            {
                SpacebarToOpenDropdownPressed();
            }));

        /// <summary>
        /// Lets the left arrow move keyboard focus to the previous focusable element, such as the
        /// previous PIN box.
        /// </summary>
        public ICommand LeftKeyPressedCommand
        {
            get
            {
                return _leftKeyPressedCommand ?? (_leftKeyPressedCommand = new RelayCommand(x =>
                {
                    LeftKeyPressed();
                }));
            }
        }

        /// <summary>
        /// Lets the right arrow move keyboard focus to the next focusable element.
        /// </summary>
        public ICommand RightKeyPressedCommand
        {
            get
            {
                return _rightKeyPressedCommand ?? (_rightKeyPressedCommand = new RelayCommand(x =>
                {
                    RightKeyPressed();
                }));
            }
        }

        /// <summary>
        /// Sets the Windows Hello opt-in flag when its checkbox is checked.
        /// </summary>
        private void WinHelloEnableAsync(object x)
        {
            IsWinHelloChecked = true;
        }

        // Method to handle left arrow key press
        private static void LeftKeyPressed()
        {
            if (Keyboard.FocusedElement is UIElement focusedElement)
            {
                focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }

        // Method to handle right arrow key press
        private static void RightKeyPressed()
        {
            if (Keyboard.FocusedElement is UIElement focusedElement)
            {
                focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Runs when the user proceeds from the popup shown after Windows Hello registration. The
        /// user has already passed PIN login, so it signs them in directly without another Hello
        /// prompt.
        /// </summary>
        private async Task AfterWinHelloProceedAsync(object x)
        {
            IsWinHelloPopupVisible = false;
            // Bumping the counter makes a later LoginAsync call take the PIN path once instead of
            // the Windows Hello challenge.
            winHelloEnableButtonPressed++;
            var userid = SelectUser();
            SetBusyState(true);
            await AfterAuthenticationWinHello(userid);
            SetBusyState(false);
        }

        private void SpacebarToOpenDropdownPressed()
        {
            // The flag is only ever set to true here; nothing in this class clears it.
            IsSpaceBarPressed = true;
        }

        /// <summary>
        /// Flips between masked and plain PIN display. The current image source is the only record
        /// of which mode is active.
        /// </summary>
        private void ShowHidePassword()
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
        /// Async void override, so any exception would have nowhere to go. The catch logs it
        /// instead. The order is: base timer handling, then logout status, then a logged-out event,
        /// then a redirect to the login page.
        /// </summary>
        protected override async void MaxSessionTimerStopEvent()
        {
            try
            {
                base.MaxSessionTimerStopEvent();
                await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);
                RaiseLoginEvent(false);
                RaisePageRedirectEvent();
            }
            catch (Exception exc)
            {
                _appLogger.LogError(exc, "Error at MaxSessionTimerStopEvent occurs");
            }
        }

        /// <summary>
        /// Rebuilds the suggestions from the cached _users and does not reload from storage.
        /// </summary>
        public ICommand UserNameChanged =>
            _usernameChanged ?? (_usernameChanged = new RelayCommand((x) =>
            {
                LoadUsernameSuggestions();
            }));

        public ICommand RemindmeLaterCommand =>
            _remindmeLaterCommand ?? (_remindmeLaterCommand = new AsyncRelayCommand(async () =>
            {
                await RemindmeLaterAsync().ConfigureAwait(true);
            }));

        public ICommand UserNameDropdownSelectionChanged =>
            _userNameDropdownSelectionChanged ?? (_userNameDropdownSelectionChanged = new RelayCommand((x) =>
            {
                UserNameDropdownChanged();
            }));


        /// <summary>
        /// Entry point when the view loads. It prepares the whole form and user list.
        /// </summary>
        public ICommand LoginControlLoaded => _loginControlLoaded ?? (_loginControlLoaded = new AsyncRelayCommand(async () =>
        {
            await LoadLoginScreen();
        }));

        private async Task LoadLoginScreen()
        {
            SetBusyState(true);
            // Clears any previous PIN, selection and suggestions before the list is reloaded.
            ResetForm();
            IsComboLoading = false;

            // Offline path: users are still loaded from the local store, but cleanup, error reset
            // and the text box, dropdown and PIN visibility setup are all skipped.
            if (!await CheckInternet())
            {
                SetBusyState(false);
                IsComboLoading = true;
                await LoadUserNameAsync().ConfigureAwait(true);
                return;
            }
            ErrorMessage = string.Empty;

            // Stale users are removed before the list is loaded so they never appear as
            // suggestions.
            await RemoveNonExistingUserFromDBAsync();
            IsUpdatedVersion = true;
            await LoadUserNameAsync().ConfigureAwait(true);
            // A free-text box is used for zero or one stored user, and a dropdown otherwise. With
            // 3 users the box is disabled and the dropdown shown.
            IsUserTextBoxEnabled = (_users.Count == 1 || !_users.Any());
            DropDownVisibility = !IsUserTextBoxEnabled;
            if(DeviceHelper.GetDeviceType() == ResourceFile.Dedicated)
            {
                // For a single user on a dedicated device, the PIN boxes show unless that user
                // signs in with Windows Hello. In that case submit is enabled straight away
                // because no PIN is needed.
                PinVisibility = _users.Count == 1 && AuthTypeSingleUser!= ResourceFile.WinHello;
                IsSubmitBtnEnable = _users.Count == 1 && AuthTypeSingleUser== ResourceFile.WinHello;
            }
            SetUserLabel();

            SetBusyState(false);
            IsComboLoading = true;
            if(DeviceHelper.GetDeviceType() == ResourceFile.Dedicated)
            {
                // Decides whether to offer the Windows Hello opt-in checkbox, only on dedicated
                // devices.
                CheckWinHelloRequired();
            }
        }

        private void SetUserLabel()
        {
            // The label is chosen to match the input mode set in LoadLoginScreen.
            ChooseUserText = IsUserTextBoxEnabled ? ResourceFile.Label_User : ResourceFile.Label_ChooseUser;
        }

        /// <summary>
        /// Asks the service which users no longer exist, looks each one up locally by ZID, and
        /// removes those found. It does nothing offline.
        /// </summary>
        private async Task RemoveNonExistingUserFromDBAsync()
        {
            if (!await CheckInternet())
            {
                return;
            }
            try
            {
                ErrorMessage = string.Empty;
                SetBusyState(true);
                var data = await _userService.GetAllNonExistingUsersFromDBAsync().ConfigureAwait(true);
                if (data?.NonExistingUsers?.UserToDelete != null)
                {
                    foreach (var user in data.NonExistingUsers.UserToDelete)
                    {
                        var existingUser = await _userService.GetUserByZidAsync(user.ZID).ConfigureAwait(true);
                        // Users listed for deletion but missing locally are skipped.
                        if (existingUser != default)
                        {
                            await _userRepository.RemoveUserAsync(existingUser).ConfigureAwait(true);
                        }
                    }
                }
                SetBusyState(false);


            }
            catch (Exception ex)
            {
                // An exception stops the loop. Users already removed stay removed, and the message
                // is shown to the user.
                ErrorMessage = ex.Message;
                SetBusyState(false);
                _appLogger.LogError(ex, "Error occurred while removing non-existing users from database");
            }

        }

        private void LoadUsernameSuggestions()
        {
            UserNameSuggestions.Clear();

            var groupedUsers = _users?.GroupBy(user => user.OrgEmail).ToList();

            if (groupedUsers != null)
            {
                foreach (var group in groupedUsers)
                {
                    // The org name inside brackets is what ExtractOrgcodeWithinBracket later reads
                    // back as the org for login. Unique emails carry no brackets, so their org
                    // comes back null.
                    if (group.Count() > 1)
                    {
                        foreach (var user in group)
                        {
                            UserNameSuggestions.Add(new UserNameSuggestionDto
                            {
                                UserId = user.UserId,
                                OrgEmail = user.OrgEmail,
                                UserName = user.UserName,
                                UserNameDisplayText = $"{user.OrgEmail}({user.OrgName})",
                                AuthType = user.AuthType
                            });
                        }
                    }
                    else
                    {
                        var user = group.First();
                        UserNameSuggestions.Add(new UserNameSuggestionDto
                        {
                            UserId = user.UserId,
                            OrgEmail = user.OrgEmail,
                            UserName = user.UserName,
                            UserNameDisplayText = user.OrgEmail,
                            AuthType = user.AuthType
                        });
                    }
                }
            }
            // The dropdown is made visible even when there are no users.
            DropDownVisibility = true;
        }

        /// <summary>
        /// Signs in with the current PIN and redirects. Unlike LoginAsync, it skips the version
        /// comparison, the audit log and both Windows Hello paths.
        /// </summary>
        public async Task RemindmeLaterAsync()
        {
            try
            {
                SetBusyState(true);
                var hashedPassword = SHA256Helper.ComputeSha256Hash(Password);
                if (SelectedUser == null || _users?.Count == 1)
                {
                    // With no selection or one user, the name comes from UserName. "user1 (OrgA)"
                    // becomes "user1 ", then the call below trims it to "user1".
                    username = ExtractSubstringUntilCharacter(UserName, '(');
                }
                else
                {
                    username = SelectedUser.UserName;
                }
                // Null org when nothing is selected.
                string orgname = SelectedUser != null ? ExtractOrgcodeWithinBracket(SelectedUser.UserNameDisplayText) : null;
                var loggedInUser = await _userService.LoginAsync(username.Trim(), hashedPassword.Trim(), orgname).ConfigureAwait(true);
                SetBusyState(false);
                RaiseLoginEvent(true);
                _applicationIdleService.InitializeIdleSession();

                if (UserNameSuggestions.Count > 0)
                {
                    // Finds the label of the signed-in user among the suggestions. It becomes null
                    // if that user id is not listed, which skips the redirect below.
                    displayText = UserNameSuggestions.FirstOrDefault(s => s.UserId == loggedInUser.UserId)?.UserNameDisplayText;
                }
                else
                {
                    displayText = OrgEmail;
                }

                if (displayText != null)
                {
                    GlobalVariables.SelectedUserDisplayText = displayText;
                    PerformPageRedirect(loggedInUser.UserId, displayText);
                }
                // The session timer and form reset run whether or not a redirect happened.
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
        /// Picks the user to act on. It is the alphabetically first stored user when nothing is
        /// selected or only one user exists, and the selected entry otherwise.
        /// </summary>
        private int SelectUser()
        {
            var firstUser = _users?.FirstOrDefault();
            var selectedUser = firstUser;
            int userid;
            if (SelectedUser == null || _users?.Count == 1)
            {
                userid = selectedUser.UserId;
            }
            else
            {
                userid = SelectedUser.UserId;
            }
            return userid;
        }

        /// <summary>
        /// Creates a Windows Hello key credential named after the user's email. It stores the
        /// public key as base64 on the user and switches their AuthType to WinHello.
        /// </summary>
        private async Task RegisterWinHello()
        {
            try
            {
                SetBusyState(true);
                // Requires users loaded by LoadUserNameAsync; an empty or null list is reported as
                // no user found.
                if (_users == null || !_users.Any())
                {
                    throw new UserException(ResourceFile.Error_NoUserFound);
                }

                var userid = SelectUser();
                var user = await _userService.GetUserByUserIdEntityAsync(userid).ConfigureAwait(true);

                if (user == null)
                {
                    throw new UserException(ResourceFile.Error_NoUserFound);
                }
                // Raised before any OS prompt and cleared in finally, so it drops on every exit
                // path, including the early returns.
                WindowsHello.IsInProgress = true;
                // The support check returns an error text, which is empty when passkeys can be
                // used. A non-empty text stops registration and stays visible.
                ErrorMessage = await PassKeyHelper.ValidatePasskeySupportAsync();
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    SetBusyState(false);
                    return;
                }
                // ReplaceExisting overwrites any earlier credential with the same account name, so
                // re-registering does not fail on a leftover key.
                var creationresult = await KeyCredentialManager.RequestCreateAsync(user.Email, KeyCredentialCreationOption.ReplaceExisting);
                if (creationresult.Status != KeyCredentialStatus.Success)
                {

                    switch (creationresult.Status)
                    {
                        case KeyCredentialStatus.NotFound:
                            ErrorMessage = ResourceFile.Error_Passkey_removed;
                            break;
                        case KeyCredentialStatus.UserCanceled:
                            ErrorMessage = ResourceFile.Error_Passkey_RegistrationCancel;
                            break;
                        default:
                            ErrorMessage = "Passkey registration failed. Please try again";
                            break;
                    }
                    SetBusyState(false);
                    return;
                }
                // RetrievePublicKey returns an X.509 SubjectPublicKeyInfo blob by default.
                // LoginWithWinHello imports it with that same blob type.
                CryptographicBuffer.CopyToByteArray(creationresult.Credential.RetrievePublicKey(), out var publicKeyBytes);
                var username = Convert.ToBase64String(publicKeyBytes);
                user.WinHelloPubKey = username;
                user.AuthType = ResourceFile.WinHello;
                await _userService.UpdateUserWinHelloPublickeyAsync(user).ConfigureAwait(true);

                // Hides the opt-in checkbox and PIN boxes and shows the popup. Its proceed command
                // runs AfterWinHelloProceedAsync to finish sign-in.
                ShowCheckboxforWinHello = false;
                PinVisibility = false;
                SetBusyState(false);
                IsWinHelloPopupVisible = true;
                user = null;
            }
            catch (Exception ex)
            {
                // Failures are only logged here; ErrorMessage keeps whatever it last held.
                SetBusyState(false);
                _appLogger.LogError(ex, "Error at RegisterWinHello clicks");
            }
            finally
            {
                WindowsHello.IsInProgress = false;
            }
        }

        /// <summary>
        /// Loads all stored users into _users, sorted by name, and rebuilds the suggestions.
        /// </summary>
        private async Task LoadUserNameAsync()
        {
            try
            {
                var users = await _userService.GetAllUsersAsync().ConfigureAwait(true);
                // Skip(1).Any() checks for exactly one user without counting the whole sequence.
                if (users.Any() && !users.Skip(1).Any())
                {
                    // Builds "name (org)" with a space before the bracket. For UserName "user1"
                    // and OrgName "OrgA" this gives "user1 (OrgA)", which the login code cuts back
                    // to "user1".
                    UserName = users.First().UserName + " (" + users.First().OrgName + ")";
                    OrgEmail = users.First().OrgEmail;
                    UserId = users.First().UserId;
                    AuthTypeSingleUser = users.First().AuthType;
                }
                else if (users == null || (users != null && users.Count() == 0))
                {
                    OrgEmail = string.Empty;

                }
                if (users != null)
                {
                    // Sorting by UserName makes "first user" in SelectUser mean alphabetically
                    // first.
                    _users = users.OrderBy(items => items.UserName).ToList();
                    LoadUsernameSuggestions();
                }


            }
            catch (Exception ex)
            {
                // On failure UserName is cleared. _users keeps its previous value, or becomes empty
                // when it had none.
                UserName = string.Empty;
                // Leaves _users non-null so later Count reads on it still work.
                _users ??= new List<UserModel>();

                _appLogger.LogError(ex, "Error at Load username");
            }
        }

        /// <summary>
        /// Completes a sign-in that needs no PIN call. It raises the login event, starts the idle
        /// session, updates the logout status and sets the login flag for this user, then redirects
        /// and starts the session timer.
        /// </summary>
        private async Task AfterAuthenticationWinHello(int userid)
        {
            RaiseLoginEvent(true);
            _applicationIdleService.InitializeIdleSession();
            // The logout status update runs before this user's login flag is set.
            await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);
            await _userRepository.UpdateUserLoginFlagAsync(userid).ConfigureAwait(true);

            if (UserNameSuggestions.Count > 0)
            {
                displayText = UserNameSuggestions.FirstOrDefault(s => s.UserId == userid)?.UserNameDisplayText;
            }
            else
            {
                displayText = OrgEmail;
            }

            if (displayText != null)
            {
                GlobalVariables.SelectedUserDisplayText = displayText;
                PerformPageRedirect(userid, displayText);
            }
            SetMaxSessionTimer();
        }

        /// <summary>
        /// Challenge-response check. It opens the Hello credential named by the email, has the
        /// device sign 32 random bytes, and verifies the signature against the stored public key.
        /// It returns true only when verification passes; other outcomes return false, mostly with
        /// ErrorMessage set.
        /// </summary>
        private async Task<bool> LoginWithWinHello(string username, int userid, string email)
        {
            try
            {
                var healthStatus = await PassKeyHelper.ValidatePasskeySupportAsync();
                ErrorMessage = healthStatus;
                // An unsupported device returns false with the support message left in
                // ErrorMessage.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    return false;
                }
                string passKeyUser = email;

                WindowsHello.IsInProgress = true;
                var openResult = await KeyCredentialManager.OpenAsync(passKeyUser);
                if (openResult.Status != KeyCredentialStatus.Success)
                {
                    switch (openResult.Status)
                    {
                        case KeyCredentialStatus.NotFound:
                            ErrorMessage = ResourceFile.Error_Passkey_removed;
                            return false;
                        case KeyCredentialStatus.UserCanceled:
                            ErrorMessage = ResourceFile.Error_Passkey_authenticationCancel;
                            return false;
                        // Any other status returns false and leaves ErrorMessage as the empty
                        // support result.
                        default:
                            return false;
                    }
                }
                if (openResult.Credential == null)
                {
                    ErrorMessage = "Passkey credential is unavailable.";
                    return false;
                }

                // The public key comes from the local repository entry for this email, saved by
                // RegisterWinHello.
                var userData = await _userRepository.GetUserByEmailAsync(email).ConfigureAwait(true);

                if (userData == null)
                {
                    ErrorMessage = "User account not found";
                    return false;
                }
                var publicKeyBytes = Convert.FromBase64String(userData.WinHelloPubKey);
                if (string.IsNullOrWhiteSpace(userData.WinHelloPubKey))
                {
                    ErrorMessage = "Passkey is not registered for this account.";
                    return false;
                }

                var session = openResult.Credential;
                // A fresh 32-byte random challenge is made on every attempt, so each sign-in is
                // checked against a new value.
                var challenge = CryptographicBuffer.GenerateRandom(32);
                var signResult = await session.RequestSignAsync(challenge);
                if (signResult.Status != KeyCredentialStatus.Success)
                {
                    if (signResult.Status == KeyCredentialStatus.UserCanceled)
                    {
                        ErrorMessage = ResourceFile.Error_Passkey_authenticationCancel;
                        return false;
                    }
                    ErrorMessage = "Failed to sign the Passkey challenge";
                    return false;
                }
                var buff = CryptographicBuffer.DecodeFromBase64String(userData.WinHelloPubKey);
                // RSA PKCS#1 v1.5 with SHA-256 is the algorithm used to verify the signature
                // returned by RequestSignAsync.
                var provider = AsymmetricKeyAlgorithmProvider.OpenAlgorithm(AsymmetricAlgorithmNames.RsaSignPkcs1Sha256);
                var importedKey = provider.ImportPublicKey(buff, CryptographicPublicKeyBlobType.X509SubjectPublicKeyInfo);

                // The signature must match this exact challenge under the stored key, or sign-in
                // fails.
                bool isVerified = CryptographicEngine.VerifySignature(importedKey, challenge, signResult.Result);

                if (!isVerified)
                {
                    ErrorMessage = " Passkey verification failed. Please re-register.";
                    return false;
                }
                return true;
            }
            catch (FormatException)
            {
                ErrorMessage = "Stored Passkey public key is invalid.";
                return false;
            }
            catch (Exception exc)
            {
                // Other errors are logged with their message only; ErrorMessage keeps its last
                // value.
                _appLogger.LogError("Error at Winhello Login: {Message}", exc.Message);
                return false;
            }
            finally
            {
                WindowsHello.IsInProgress = false;
            }
        }

        /// <summary>
        /// Returns the part of input before the first occurrence of character. "user1 (OrgA)" with
        /// '(' gives "user1 ". Input without the character, or null or empty input, is returned
        /// unchanged.
        /// </summary>
        private static string ExtractSubstringUntilCharacter(string input, char character)
        {
            if (!string.IsNullOrEmpty(input))
            {
                int characterIndex = input.IndexOf(character);

                if (characterIndex >= 0)
                {
                    string substring = input.Substring(0, characterIndex);
                    return substring;
                }
            }
            // Return the input string unchanged if the character is not found
            return input;
        }

        private static string ExtractOrgcodeWithinBracket(string input)
        {
            string pattern = @"\((.*?)\)";
            var match = Regex.Match(input, pattern);

            if (match.Success)
            {
                // Extract the text within the brackets from the first capture group
                return match.Groups[1].Value;
            }
            return null;
        }

        /// <summary>
        /// Backspace in a box that holds a digit clears that box and keeps focus there. In an
        /// already empty box it clears the previous box and moves focus back. For example,
        /// Backspace on an empty Pass3 clears Pass2 and focuses it. Pass1 only clears itself.
        /// </summary>
        private void BackSpacePressed(object name)
        {
            string input = (string)name;
            bool isMove = false;
            switch (input)
            {
                case "Pass1":
                    Pass1 = string.Empty;
                    ErrorMessage = string.Empty;
                    break;
                case "Pass2":
                    if (!string.IsNullOrEmpty(Pass2))
                    {
                        Pass2 = string.Empty;
                        isMove = false;
                    }
                    else
                    {
                        isMove = true;
                        Pass1 = string.Empty;
                    }
                    ErrorMessage = string.Empty;
                    break;
                case "Pass3":
                    if (!string.IsNullOrEmpty(Pass3))
                    {
                        Pass3 = string.Empty;
                        isMove = false;
                    }
                    else
                    {
                        isMove = true;
                        Pass2 = string.Empty;
                    }
                    ErrorMessage = string.Empty;
                    break;
                case "Pass4":
                    if (!string.IsNullOrEmpty(Pass4))
                    {
                        Pass4 = string.Empty;
                        isMove = false;
                    }
                    else
                    {
                        isMove = true;
                        Pass3 = string.Empty;
                    }
                    ErrorMessage = string.Empty;
                    break;
                case "Pass5":
                    if (!string.IsNullOrEmpty(Pass5))
                    {
                        Pass5 = string.Empty;
                        isMove = false;
                    }
                    else
                    {
                        isMove = true;
                        Pass4 = string.Empty;
                    }

                    ErrorMessage = string.Empty;
                    break;
                case "Pass6":
                    if (!string.IsNullOrEmpty(Pass6))
                    {
                        Pass6 = string.Empty;
                        isMove = false;
                    }
                    else
                    {
                        isMove = true;
                        Pass5 = string.Empty;
                    }

                    ErrorMessage = string.Empty;
                    break;
                default:
                    break;
            }

            // Focus moves only in the empty-box case, so the cursor follows the digit that was
            // removed.
            if (isMove)
            {
                if (Keyboard.FocusedElement is UIElement focusedElement)
                {
                    focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
            }
        }

        /// <summary>
        /// Handles each change in a PIN box. It enables the next box and moves focus forward after
        /// a digit, clears non-digits, and starts login once the sixth box gets a digit.
        /// </summary>
        private async Task Passchanged(object name)
        {
            string input = (string)name;
            bool canMove = false;
            // A single user who signs in with Windows Hello gets an error telling them the PIN
            // path is not available.
            if(AuthTypeSingleUser == ResourceFile.WinHello)
            {
                ErrorMessage = ResourceFile.Error_Passkey_doesnotsupport;
            }
            // PIN handling stops for Windows Hello users and when no users are stored, so the
            // boxes neither advance nor trigger login.
            if (SelectedUser != null && SelectedUser.AuthType == ResourceFile.WinHello || AuthTypeSingleUser == ResourceFile.WinHello || _users.Count == 0)
            {
                return;
            }
            // Recomputes Password and the submit state before the switch, using the box values as
            // they stand now.
            EnableSubmitButton();
            switch (input)
            {
                case "Pass1":
                    // A digit enables the next box and moves focus there. An empty box disables
                    // the next one only if that box is empty too, so typed digits further on stay
                    // reachable.
                    if (!string.IsNullOrEmpty(Pass1))
                    {
                        canMove = true;
                        IsEnabledPass2 = true;
                    }
                    else if (string.IsNullOrEmpty(Pass2))
                    {
                        IsEnabledPass2 = false;
                        canMove = false;
                    }

                    // Check if value typed is a number or select number else set value to string empty
                    if (!regex.IsMatch(Pass1))
                    {
                        Pass1 = string.Empty;
                        return;
                    }
                    break;
                case "Pass2":
                    if (!string.IsNullOrEmpty(Pass2))
                    {
                        canMove = true;
                        IsEnabledPass3 = true;
                    }
                    else if (string.IsNullOrEmpty(Pass3))
                    {
                        IsEnabledPass3 = false;
                        canMove = false;
                    }

                    // Check if value typed is a number or select number else set value to string empty
                    if (!regex.IsMatch(Pass2))
                    {
                        Pass2 = string.Empty;
                        return;
                    }
                    break;
                case "Pass3":
                    if (!string.IsNullOrEmpty(Pass3))
                    {
                        canMove = true;
                        IsEnabledPass4 = true;
                    }
                    else if (string.IsNullOrEmpty(Pass4))
                    {
                        IsEnabledPass4 = false;
                        canMove = false;
                    }

                    // Check if value typed is a number or select number else set value to string empty
                    if (!regex.IsMatch(Pass3))
                    {
                        Pass3 = string.Empty;
                        return;
                    }
                    break;
                case "Pass4":
                    if (!string.IsNullOrEmpty(Pass4))
                    {
                        canMove = true;
                        IsEnabledPass5 = true;
                    }
                    else if (string.IsNullOrEmpty(Pass5))
                    {
                        IsEnabledPass5 = false;
                        canMove = false;
                    }

                    // Check if value typed is a number or select number else set value to string empty
                    if (!regex.IsMatch(Pass4))
                    {
                        Pass4 = string.Empty;
                        return;
                    }
                    break;
                case "Pass5":
                    if (!string.IsNullOrEmpty(Pass5))
                    {
                        canMove = true;
                        IsEnabledPass6 = true;
                    }
                    else if (string.IsNullOrEmpty(Pass6))
                    {
                        IsEnabledPass6 = false;
                        canMove = false;
                    }

                    // Check if value typed is a number or select number else set value to string empty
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
                        break;
                    }

                    // Shortening means a deletion. "4" followed by "" is length 0 < 1, so only the
                    // stored value is updated. "" followed by "4" is 1 ≥ 0, so login runs.
                    if (Pass6.Length < previousPass6.Length)
                    {
                        previousPass6 = Pass6;
                        break;
                    }

                    previousPass6 = Pass6;
                    // Submit is disabled before the automatic login so the button cannot start a
                    // second attempt at the same time.
                    IsSubmitBtnEnable = false;
                    await LoginAsync();
                    break;
                default:
                    break;

            }

            if (canMove)
            {
                if (Keyboard.FocusedElement is UIElement focusedElement)
                {
                    focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }

        }

        /// <summary>
        /// Submit is enabled in three cases. The first is a single user with Windows Hello. The
        /// second is a six-character PIN with a non-empty name, for example boxes 1 to 6 giving
        /// "123456". The third is a selected user with an auth type on a dedicated device.
        /// </summary>
        private void EnableSubmitButton()
        {
            SetPassword();
            IsSubmitBtnEnable = (_users?.Count == 1 && AuthTypeSingleUser == ResourceFile.WinHello) || (Password.Trim().Length == 6 && !string.IsNullOrEmpty(UserName)) || (SelectedUser != null && DeviceHelper.GetDeviceType() == ResourceFile.Dedicated && !string.IsNullOrWhiteSpace(SelectedUser.AuthType));
        }

        public void SetPassword()
        {
            // string.Join treats null entries as empty, so Password is never null here. Boxes "1",
            // "2", null, "", "5", "6" give "1256".
            var pass = new string[] { Pass1, Pass2, Pass3, Pass4, Pass5, Pass6 };
            Password = string.Join("", pass);
        }

        /// <summary>
        /// Updates the PIN, submit and error state after the user changes. It then opens the
        /// dropdown when the text box is disabled and closes it otherwise. It is async void, so
        /// callers do not wait for the passkey check.
        /// </summary>
        private async void UserNameDropdownChanged()
        {
            if(DeviceHelper.GetDeviceType() == ResourceFile.Dedicated)
            {
                if (SelectedUser != null && SelectedUser.AuthType == ResourceFile.WinHello)
                {
                    ErrorMessage = await PassKeyHelper.ValidatePasskeySupportAsync();
                    // An unsupported device returns here with the message shown. The PIN and
                    // dropdown state below are left as they were.
                    if (!string.IsNullOrEmpty(ErrorMessage))
                    {
                        return;
                    }
                    IsSubmitBtnEnable = true;
                    PinVisibility = false;
                    ShowCheckboxforWinHello = false;
                }
                else if (_users?.Count == 1 && AuthTypeSingleUser == ResourceFile.WinHello)
                {
                    ErrorMessage = await PassKeyHelper.ValidatePasskeySupportAsync();
                    if (!string.IsNullOrEmpty(ErrorMessage))
                    {
                        return;
                    }
                    IsSubmitBtnEnable = true;
                    PinVisibility = false;
                    ShowCheckboxforWinHello = false;
                }
                else
                {
                    PinVisibility = true;
                    CheckWinHelloRequired();
                }
            }
            else
            {
                // On other devices, Windows Hello users get a not-supported message and no PIN
                // boxes; everyone else gets the PIN boxes and a cleared error.
                if(SelectedUser != null && SelectedUser.AuthType== ResourceFile.WinHello)
                {
                    ErrorMessage = ResourceFile.Error_PasskeyNotSupportedApp;
                }
                else
                {
                    ErrorMessage = string.Empty;
                    PinVisibility = true;
                }
                
            }

            if (IsUserTextBoxEnabled)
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
        /// Shows the Windows Hello opt-in checkbox only on dedicated devices, for users whose auth
        /// type is PinEntry or empty. Without a real selection it follows PinVisibility. The empty
        /// DTO from ResetForm has UserId 0 and so takes that branch.
        /// </summary>
        private async void CheckWinHelloRequired()
        {
            if (SelectedUser != null && SelectedUser.UserId != 0)
            {
                // Throws UserException when the service has no user for that id.
                var userData = await _userService.GetUserByUserIdAsync(SelectedUser.UserId).ConfigureAwait(true) ?? throw new UserException(ResourceFile.Error_NoUserFound);
                ShowCheckboxforWinHello = DeviceHelper.GetDeviceType() == ResourceFile.Dedicated && (userData.AuthType == ResourceFile.PinEntry || string.IsNullOrWhiteSpace(userData.AuthType));
            }
            else
            {
                ShowCheckboxforWinHello = DeviceHelper.GetDeviceType() == ResourceFile.Dedicated && PinVisibility;
            }

        }

        /// <summary>
        /// Returns false when the app must be updated, and true when it may continue. minVersion
        /// &gt; 0 means the app is older than the minimum, and latestVersion &lt; 0 means it is
        /// older than the latest. App 2.1 with minimum 2.0 and latest 2.3 shows the latest-version
        /// panel. App 1.9 shows the minimum-version panel. App 2.3 returns true.
        /// </summary>
        public async Task<bool> CompareVersionAsync()
        {
            try
            {
                var appVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)?.ProductVersion;
                if (appVersion != null)
                {
                    var value = await _validationService.HandleAppVersionAsync();
                    LatestVersion = value.Version.Latest;
                    MinVersion = value.Version.Min;
                    var minVersion = System.Version.Parse(value.Version.Min).CompareTo(System.Version.Parse(appVersion));
                    var latestVersion = System.Version.Parse(appVersion).CompareTo(System.Version.Parse(value.Version.Latest));
                    // Both arms need the app at or above the minimum and below the latest version.
                    // An app below the minimum falls through to the next check.
                    if ((minVersion < 0 && latestVersion < 0) || (minVersion == 0 && latestVersion < 0))
                    {
                        IsLatestVersionStackVisible = true;
                        IsMinVersionStackVisible = false;
                        return false;
                    }
                    else if (minVersion > 0)
                    {
                        IsLatestVersionStackVisible = false;
                        IsMinVersionStackVisible = true;
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                // A failed lookup or a version string Version.Parse cannot read lands here. The
                // message is shown and the method returns true, so login is not blocked.
                ErrorMessage = ex.Message;
            }
            return true;
        }

        /// <summary>
        /// Main login path. It resolves the name, then on dedicated devices it may use Windows
        /// Hello. Otherwise it sends the hashed PIN, writes an audit entry, checks the app version,
        /// and then either registers Windows Hello or redirects into the app.
        /// </summary>
        private async Task LoginAsync()
        {
            try
            {
                SetBusyState(true);
                SetPassword();
                // The name comes from the single-user text "name (org)" or from the selected
                // suggestion, the same rule RemindmeLaterAsync uses.
                if (SelectedUser == null || _users?.Count == 1)
                {
                    username = ExtractSubstringUntilCharacter(UserName, '(');
                }
                else
                {
                    username = SelectedUser.UserName;
                }
                if (DeviceHelper.GetDeviceType() == ResourceFile.Dedicated)
                {
                    var userData = await _userService.GetUserByUserNameAsync(username.Trim()).ConfigureAwait(true);
                    // A Windows Hello user on a dedicated device goes through the challenge and
                    // returns whatever the result, never falling back to the PIN. This is skipped
                    // once right after the registration popup.
                    if (userData != null && userData.AuthType == ResourceFile.WinHello && winHelloEnableButtonPressed == 0)
                    {
                        var result = await LoginWithWinHello(username.Trim(), userData.Id, userData.Email);
                        if (result)
                        {
                            await AfterAuthenticationWinHello(userData.Id);
                        }
                        SetBusyState(false);
                        return;
                    }
                    // Cleared so the next login for a Windows Hello user asks for Hello again.
                    winHelloEnableButtonPressed = 0;
                }
                if (!await CheckInternet())
                {
                    // Offline, submit is re-evaluated and the attempt stops without contacting the
                    // service.
                    EnableSubmitButton();
                    SetBusyState(false);
                    return;
                }
                // The PIN is sent to the service only after passing through
                // SHA256Helper.ComputeSha256Hash.
                var hashedPassword = SHA256Helper.ComputeSha256Hash(Password);
                var orgName = SelectedUser != null ? ExtractOrgcodeWithinBracket(SelectedUser.UserNameDisplayText) : null;
                ErrorMessage = string.Empty;
                var loggedInUser = await _userService.LoginAsync(username.Trim(), hashedPassword.Trim(), orgName).ConfigureAwait(true);

                if (loggedInUser != null)
                {
                    // Add audit log entry
                    SaveAuditLog("Successfully Logged In",
                                 Status.Success,
                                 loggedInUser.UserName);
                }
                // The version check runs only after the login call has succeeded.
                var version = await CompareVersionAsync();
                SetBusyState(false);
                if (loggedInUser != null)
                {
                    if (version)
                    {
                        // When the user opted in, Windows Hello is registered and the redirect
                        // waits for the popup's proceed command. The form is not reset on this
                        // path.
                        if (IsWinHelloChecked)
                        {
                            await RegisterWinHello();
                            IsWinHelloChecked = false;
                        }
                        else
                        {
                            RaiseLoginEvent(true);
                            _applicationIdleService.InitializeIdleSession();
                            
                            if (UserNameSuggestions.Count > 0)
                            {
                                displayText = UserNameSuggestions.FirstOrDefault(s => s.UserId == loggedInUser.UserId)?.UserNameDisplayText;
                            }
                            else
                            {
                                displayText = OrgEmail;
                            }

                            if (displayText != null)
                            {
                                GlobalVariables.SelectedUserDisplayText = displayText;
                                PerformPageRedirect(loggedInUser.UserId, displayText);
                            }
                            SetMaxSessionTimer();
                            ResetForm();
                        }
                    }
                    else
                    {
                        // An outdated app gets no redirect; the user stays on the login page with
                        // IsUpdatedVersion false.
                        ErrorMessage = string.Empty;
                        IsUpdatedVersion = false;
                    }
                }


            }
            catch (Exception ex)
            {
                // Exceptions from the service, such as UserException, show their message to the
                // user.
                ErrorMessage = ex.Message;
                SetBusyState(false);
                _appLogger.LogError("Error at Login: {Message}", ex.Message);
            }
        }
        #endregion

        #region others

        /// <summary>
        /// SelectedUser gets an empty DTO rather than null, which runs UserNameDropdownChanged
        /// through its setter. After a reset, SelectedUser != null checks are true while its fields
        /// are empty. _users is kept.
        /// </summary>
        public override void ResetForm()
        {
            SelectedUser = new UserNameSuggestionDto();
            // A new collection instance is assigned, not the old one cleared, and the change is
            // raised through SetProperty.
            UserNameSuggestions = new ObservableCollection<Dto.UserNameSuggestionDto>();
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
        /// Records a Login action with the given text, status and user name through the audit log
        /// service.
        /// </summary>
        private void SaveAuditLog(string info, Status status, string createdBy)
        {
            var auditLog = new AuditLogDto
            {
                Action = Services.Enums.Action.Login.ToString(),
                CreatedBy = createdBy,
                Info = info,
                Status = status.ToString()
            };
            _auditLogService.AddAuditLog(auditLog);
        }

        /// <summary>
        /// Moves to the authenticated page. The greeting reads "Hello " + label + ",", and the same
        /// label is used as the tooltip.
        /// </summary>
        private void PerformPageRedirect(int userId, string displayText)
        {
            ErrorMessage = string.Empty;
            var data = new PageReloadEventData
            {
                UserId = userId,
                AppPage = AppPage.Authentication,
                IsLoggedIn = true,
                UserProfile = "Hello " + displayText + ",",
                IsAppLatestVersion = IsAppLatestVersion,
                IsVersionPageSkip = true,
                OrgEmailTooltip = displayText
            };

            _eventAggregator.GetEvent<PageReloadEvent>().Publish(data);
        }

        /// <summary>
        /// Publishes on UserLogoutEvent: true after a sign-in, false when the max session ends.
        /// </summary>
        private void RaiseLoginEvent(bool isLoggedIn)
        {
            _eventAggregator.GetEvent<UserLogoutEvent>().Publish(isLoggedIn);
        }

        /// <summary>
        /// Sends the app back to the login page, carrying the current latest-version flag.
        /// </summary>
        private void RaisePageRedirectEvent()
        {
            var data = new PageReloadEventData
            {
                AppPage = AppPage.Login,
                IsAppLatestVersion = IsAppLatestVersion,
                IsVersionPageSkip = true
            };

            _eventAggregator.GetEvent<PageReloadEvent>().Publish(data);
        }
        #endregion
    }
}
