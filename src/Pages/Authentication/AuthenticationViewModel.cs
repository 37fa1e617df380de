/*
 * A WPF view model for a sign-in screen where a code is typed into six one-character boxes, Pass1
 * to Pass6, or chosen from a list of organizations. The text-changed and backspace commands fill
 * and clear the boxes and move keyboard focus. Changes to AuthenticationCode and SelectedOrg
 * recompute whether submit is enabled. AuthenticateAsync sends the trimmed code, the user id and
 * any chosen organization code to the user service, then passes the response through fixed-order
 * helpers that set the warning icon, switch views, publish page events, stop on test-device or
 * failure codes, or else record history and audit and show a toast. GlobalVariables carries shared
 * state such as a code from a URL parameter and the minimize and listening flags.
 */
using System.Windows;
using System.Windows.Input;
using Solviren.App.Desktop.Services.Interface;
using System.Runtime.InteropServices;
using Solviren.App.Desktop.Pages.Authentication.Dto;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.ViewModels;
using Microsoft.Extensions.Logging;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Exceptions;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Core;
using Prism.Events;
using Action = Solviren.App.Desktop.Services.Enums.Action;
using Solviren.App.Desktop.Data.Entity;

namespace Solviren.App.Desktop.Pages.Authentication
{
    public class AuthenticationViewModel : ViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Runs no setup: the service fields stay null and the form, name and image paths are left
        /// unset.
        /// </summary>
        public AuthenticationViewModel()
        {
        }

        public AuthenticationViewModel(
            IUserService userService,
            IAuthHistoryLogService authHistoryLogService,
            ILoggerFactory logfactory,
            IAuditLogService auditLogService,
            INotifyService notifyService,
            IEventAggregator eventAggregator)
        {
            _userService = userService;
            // The logger's category comes from this view model's type, so every error logged here
            // is grouped under it.
            _appLogger = logfactory.CreateLogger(typeof(AuthenticationViewModel));
            _auditLogService = auditLogService;
            _authHistoryLogService = authHistoryLogService;
            _eventAggregator = eventAggregator;


            // Initialize the ErrorMessage property with an empty string
            ErrorMessage = string.Empty;
            // Clears all six boxes and the code; the AuthenticationCode setter also reruns
            // ButtonIsEnabled, so the submit state starts from an empty code.
            this.ResetForm();
            Name = ResourceFile.Menu_Home;
            ImageSource = "\\Image\\Login-Icon.png";
            ActiveImageSource = "\\Image\\active_login.png";
            WarningImageSource = "\\Image\\Warning-Icon.png";
            // The yellow icon path is kept apart so HandleRsaVerificationCondition can copy it
            // into WarningImageSource and later put the default path back.
            WarningYellowImageSource = "\\Image\\Warning-Icon1.png";
            SuccessImageSource = "\\Image\\Vector.png";
      
        }
        #endregion

        #region Private Member
        private readonly IUserService _userService;
        private readonly ILogger _appLogger;
        private readonly IAuditLogService _auditLogService;
        private readonly IAuthHistoryLogService _authHistoryLogService;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Holds the code as entered. It is trimmed only when sent to the service; the auth history
        /// stores it untrimmed.
        /// </summary>
        private string _authenticationCode;

        /// <summary>
        /// One field per entry box, each meant to hold a single character once OnTextChanged has
        /// run.
        /// </summary>
        private string _pass1;
        private string _pass2;
        private string _pass3;
        private string _pass4;
        private string _pass5;
        private string _pass6;

        /// <summary>
        /// Replaced as a whole by HandleInitialLoginResponse with the organizations from each login
        /// response.
        /// </summary>
        private List<OrgNameSuggestionsDto> _orgNameSuggestions = new();
        private OrgNameSuggestionsDto _selectedOrg;
        #endregion

        #region Public Members

        /// <summary>
        /// Every assignment, including the clears in ResetForm and HandleFailedLoginAsync,
        /// recomputes whether the submit button is enabled.
        /// </summary>
        public override string AuthenticationCode
        {
            get => _authenticationCode;
            set
            {
                SetProperty(ref _authenticationCode, value);
                ButtonIsEnabled();
            }
        }

        public string Pass1
        {
            get => _pass1;
            set => SetProperty(ref _pass1, value);
        }
        public string Pass2
        {
            get => _pass2;
            set => SetProperty(ref _pass2, value);
        }
        public string Pass3
        {
            get => _pass3;
            set => SetProperty(ref _pass3, value);
        }
        public string Pass4
        {
            get => _pass4;
            set => SetProperty(ref _pass4, value);
        }
        public string Pass5
        {
            get => _pass5;
            set => SetProperty(ref _pass5, value);
        }
        public string Pass6
        {
            get => _pass6;
            set => SetProperty(ref _pass6, value);
        }
        /// <summary>
        /// Uses direct assignment plus OnPropertyChanged, so a change notice goes out even when the
        /// same instance is set again. ButtonIsEnabled follows because in list mode the button
        /// depends on the chosen organization's name.
        /// </summary>
        public OrgNameSuggestionsDto SelectedOrg
        {
            get => _selectedOrg; set
            {
                _selectedOrg = value;
                OnPropertyChanged(nameof(SelectedOrg));
                ButtonIsEnabled();
            }
        }
        public List<OrgNameSuggestionsDto> OrgNameSuggestions
        {
            get => _orgNameSuggestions;
            set => SetProperty(ref _orgNameSuggestions, value);
        }
        #endregion

        #region Commands

        private ICommand _authenticateCommand;
        /// <summary>
        /// Created on first read and reused afterward, so every binding shares one command
        /// instance.
        /// </summary>
        public ICommand AuthenticateCommand
        {
            get
            {
                if (_authenticateCommand == null)
                {
                    _authenticateCommand = new AsyncRelayCommand(AuthenticateAsync);
                }

                return _authenticateCommand;
            }
        }
        private ICommand _authControlLoaded;
        /// <summary>
        /// Same lazy pattern in ??= form; it runs AuthControlLoadedAsync when the control loads.
        /// </summary>
        public ICommand AuthControlLoaded
        {
            get
            {
                return _authControlLoaded ?? (_authControlLoaded = new AsyncRelayCommand(AuthControlLoadedAsync));
            }
        }

        private ICommand _textChanged;


        /// <summary>
        /// The command parameter is the name of the box that changed, "Pass1" to "Pass6", and
        /// OnTextChanged casts it to string.
        /// </summary>
        public ICommand TextChanged
        {
            get
            {
                if (_textChanged == null)
                {
                    _textChanged = new RelayCommand(OnTextChanged);
                }

                return _textChanged;
            }
        }

        private ICommand _backSpaceCommand;
        /// <summary>
        /// Takes the name of the box where backspace was pressed, as TextChanged does.
        /// </summary>
        public ICommand BackSpaceCommand
        {
            get
            {
                if (_backSpaceCommand == null)
                {
                    _backSpaceCommand = new RelayCommand(BackSpaceClicked);
                }

                return _backSpaceCommand;
            }
        }

        private ICommand _backClickedCommand;
        /// <summary>
        /// Leaves the organization list and returns to code entry.
        /// </summary>
        public ICommand BackClickedCommand
        {
            get
            {
                if (_backClickedCommand == null)
                {
                    _backClickedCommand = new RelayCommand(BackClicked);
                }

                return _backClickedCommand;
            }
        }

        #endregion

        #region Hepher Methods

        /// <summary>
        /// Assigns a fresh empty DTO rather than null. The SelectedOrg setter then reruns
        /// ButtonIsEnabled, which now reads code-entry mode because IsAuthStackVisible was set just
        /// before.
        /// </summary>
        private void BackClicked(object obj)
        {
            IsOrgListVisible = false;
            IsAuthStackVisible = true;
            SelectedOrg = new OrgNameSuggestionsDto();
        }

        /// <summary>
        /// A non-empty box is cleared and focus stays. An empty box clears the box before it and
        /// moves focus back. For example, backspace in an empty Pass3 empties Pass2 and steps focus
        /// to the previous element. Pass1 is always just cleared, and a name matching no case, or
        /// null, changes nothing.
        /// </summary>
        private void BackSpaceClicked(object obj)
        {
            var lastTextBox = (string)obj;

            var focus = false;

            switch (lastTextBox)
            {
                case "Pass1":
                    Pass1 = string.Empty;
                    break;
                case "Pass2":
                    if (!string.IsNullOrEmpty(Pass2))
                    {
                        Pass2 = string.Empty;
                        focus = false;
                        break;
                    }
                    focus = true;
                    Pass1 = string.Empty;
                    break;
                case "Pass3":
                    if (string.IsNullOrEmpty(Pass3))
                    {
                        focus = true;
                        Pass2 = string.Empty;
                        break;
                    }
                    Pass3 = string.Empty;
                    focus = false;
                    break;
                case "Pass4":
                    if (string.IsNullOrEmpty(Pass4))
                    {
                        focus = true;
                        Pass3 = string.Empty;
                        break;
                    }
                    Pass4 = string.Empty;
                    focus = false;
                    break;
                case "Pass5":
                    if (string.IsNullOrEmpty(Pass5))
                    {
                        focus = true;
                        Pass4 = string.Empty;
                        break;
                    }
                    Pass5 = string.Empty;
                    focus = false;
                    break;
                case "Pass6":
                    if (string.IsNullOrEmpty(Pass6))
                    {
                        focus = true;
                        Pass5 = string.Empty;
                        break;
                    }
                    Pass6 = string.Empty;
                    focus = false;
                    break;
            }

            // Moves from whichever element holds keyboard focus, so it depends on the boxes' tab
            // order.
            if (focus)
            {
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }

        private void OnTextChanged(object obj)
        {
            // Called before the early returns so the button state is refreshed on every text
            // change, including pastes.
            ButtonIsEnabled();

            var lastTextBox = (string)obj;
            var focus = false;

            // Two to five characters in the first box are cut back to the first one, and focus
            // does not move. Exactly six once trimmed, as in a paste, are spread across the boxes:
            // "123456" gives Pass1 "1" through Pass6 "6". Longer input is not split.
            if (!string.IsNullOrEmpty(Pass1) && Pass1.Length > 1 && Pass1.Length < 6)
            {
                Pass1 = Pass1[0].ToString();
                return;
            }
            else if (!string.IsNullOrEmpty(Pass1) && Pass1.Trim().Length == 6)
            {
                // Input such as " 123456 " also reaches this split: its untrimmed length of 8
                // fails the first test, and its trimmed length is 6.
                var chars = Pass1.Trim().ToCharArray();
                Pass1 = chars[0].ToString();
                Pass2 = chars[1].ToString();
                Pass3 = chars[2].ToString();
                Pass4 = chars[3].ToString();
                Pass5 = chars[4].ToString();
                Pass6 = chars[5].ToString();

                // Focus moves one step forward from the focused element, not straight to the last
                // box.
                MoveFocusToNextTextBox(true);
                return;
            }

            // For single-character typing, focus advances only when the named box now has text, so
            // clearing a box leaves focus where it is.
            switch (lastTextBox)
            {
                case "Pass1":
                    if (!string.IsNullOrEmpty(Pass1))
                    {
                        focus = true;
                    }
                    break;
                case "Pass2":
                    if (!string.IsNullOrEmpty(Pass2))
                    {
                        focus = true;
                    }
                    break;
                case "Pass3":
                    if (!string.IsNullOrEmpty(Pass3))
                    {
                        focus = true;
                    }
                    break;
                case "Pass4":
                    if (!string.IsNullOrEmpty(Pass4))
                    {
                        focus = true;
                    }
                    break;
                case "Pass5":
                    if (!string.IsNullOrEmpty(Pass5))
                    {
                        focus = true;
                    }
                    break;
                case "Pass6":
                    if (!string.IsNullOrEmpty(Pass6))
                    {
                        focus = true;
                    }

                    break;
            }

            MoveFocusToNextTextBox(focus);
        }

        private void ButtonIsEnabled()
        {
            // In code-entry mode the button is enabled by a non-empty code or by
            // GlobalVariables.FlagForListening. In list mode it needs a selected organization with
            // a non-empty OrgName. A null SelectedOrg in list mode gives false.
            IsSubmitBtnEnable = IsAuthStackVisible
                ? !string.IsNullOrEmpty(AuthenticationCode) ||  GlobalVariables.FlagForListening
                : !string.IsNullOrEmpty(SelectedOrg?.OrgName);
        }

        public void SetAuthenticationCode()
        {
            // string.Join treats null entries as empty, so boxes "1", null, "3" join to "13".
            var combinedInput = new[] { Pass1, Pass2, Pass3, Pass4, Pass5, Pass6 };
            AuthenticationCode = string.Join(string.Empty, combinedInput);
        }

        public override void ResetForm()
        {
            // The boxes are cleared first and the code last, so the single ButtonIsEnabled call
            // from the code setter sees the final empty state.
            Pass1 = string.Empty;
            Pass2 = string.Empty;
            Pass3 = string.Empty;
            Pass4 = string.Empty;
            Pass5 = string.Empty;
            Pass6 = string.Empty;
            AuthenticationCode = string.Empty;
        }
        protected override void PopupCloseClickEvent()
        {
            // Closing the popup also minimizes the window.
            IsPopupOpen = false;
            AppWindowState = WindowState.Minimized;
        }
        private async Task AuthControlLoadedAsync()
        {
            // The minimize flag is used once and reset, so only this load starts minimized and the
            // next opens normally.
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
            
            if (!string.IsNullOrEmpty(GlobalVariables.UrlParameterAuthCode))
            {
                SetBusyState(true); 
                AuthenticationCode = GlobalVariables.UrlParameterAuthCode;
                IsAuthCodeEnabled = false;
                await AuthenticateAsync();
                IsAuthCodeEnabled = true;
                SetBusyState(false);
                GlobalVariables.UrlParameterAuthCode = string.Empty;
            }
            // Whatever the URL attempt did, code entry is shown again and the form cleared, even
            // if the response had opened the organization list.
            IsAuthStackVisible = true;
            IsOrgListVisible = false;
            ResetForm();
        }

        public async Task AuthenticateAsync()
        {
            // A pending URL code overrides the typed one, and the global is cleared either way, so
            // it is used for at most one attempt.
            if (!string.IsNullOrEmpty(GlobalVariables.UrlParameterAuthCode))
            {
                AuthenticationCode = GlobalVariables.UrlParameterAuthCode;
            }
            GlobalVariables.UrlParameterAuthCode = string.Empty;

            // The code is validated only in code-entry mode. In list mode the code kept from the
            // multi-organization response is sent again with SelectedOrg?.OrgCode.
            if (IsAuthStackVisible)
            {
                // IsNullOrWhiteSpace covers the empty check too; a whitespace-only code is
                // rejected before any network call.
                if (string.IsNullOrEmpty(AuthenticationCode) || string.IsNullOrWhiteSpace(AuthenticationCode))
                {
                    ErrorMessage = ResourceFile.Error_PleaseEnterAValidCode;
                    return;
                }
            }
            var result = await CheckInternet();
            if (!result)
                return;

            try
            {
                ErrorMessage = string.Empty;
                SetBusyState(true);
                // A missing user throws UserException, which the catch below logs and shows as the
                // generic error.
                var userModel = await _userService.GetUserByUserIdAsync(UserId).ConfigureAwait(true) ?? throw new UserException(ResourceFile.Error_NoUserFound);
                var intialAuthenticationResponse = await _userService.IntialLoginVerificationAsync(
                        AuthenticationCode.Trim(),
                        UserId,
                        SelectedOrg?.OrgCode)
                    .ConfigureAwait(true);

                // These three helpers run for every response before any branch. A successful
                // verify-code publishes a page event but does not return, so the test-device,
                // failure, history and audit steps below still run.
                HandleRsaVerificationCondition(intialAuthenticationResponse);

                HandleInitialLoginResponse(intialAuthenticationResponse);

                TwoFactorSessionAuthentication(intialAuthenticationResponse, userModel);

                if (HandleTestDeviceCondition(intialAuthenticationResponse))
                    return;

                if (await HandleFailedLoginAsync(intialAuthenticationResponse))
                    return;

                var isLoginSuccess = intialAuthenticationResponse.IsSuccess;
                var message = isLoginSuccess ? "Successfully Logged In" : intialAuthenticationResponse.ErrorMessage;
                var status = isLoginSuccess ? Status.Success : Status.Failed;
                var toastMessage = isLoginSuccess ? "You are successfully logged in" : intialAuthenticationResponse.ErrorMessage;

                // History is written before ResetForm because AddAuthHistoryAsync reads
                // AuthenticationCode; in the other order AuthCode would be empty.
                await AddAuthHistoryAsync(userModel, status).ConfigureAwait(true);
                _auditLogService.AddAuditLog(
                    Action.Login,
                    message,
                    status,
                    userModel.UserName);

                ResetForm();
                SetBusyState(false);
                ToasterMessage = toastMessage;
                SetToasterTimer();
            }
            catch (Exception exception)
            {
                // Any exception, including one from history or audit, clears the busy state and
                // shows the generic error; the form is not reset.
                SetBusyState(false);
                _appLogger.LogError(exception, exception.Message);
                ErrorMessage = ResourceFile.Error_AnUnhandledErrorOccured;
            }
        }

        /// <summary>
        /// A "TEST_DEVICE_SUCCESS" code marks the response successful and shows its ErrorMessage
        /// text as the toast. Returning true makes AuthenticateAsync stop before history and audit.
        /// </summary>
        private bool HandleTestDeviceCondition(AuthentcationResult response)
        {
            if (response.Code == "TEST_DEVICE_SUCCESS")
            {
                response.IsSuccess = true;
                var toastMessage = response.ErrorMessage ?? "";

                ResetForm();
                SetBusyState(false);
                ToasterMessage = toastMessage;
                SetToasterTimer();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Acts only on a successful "verify-code" response. The session time is stored globally
        /// first. A "WEBAUTHN" source publishes the TwoDigitReg page, and any other source
        /// publishes TwoDigitAuth; both get the trimmed code.
        /// </summary>
        private void TwoFactorSessionAuthentication(AuthentcationResult authenticateModel, UserModel userModel)
        {
            if (authenticateModel.Action == "verify-code" && authenticateModel.IsSuccess)
            {
                GlobalVariables.TwofactorSession = authenticateModel.SessionTime;

                if (authenticateModel.Source == "WEBAUTHN")
                {
                    Get2FactorSendURLPage(userModel.UserId, AuthenticationCode.Trim());
                    SetBusyState(false);
                    return;
                }

                TwoFactorLogin(userModel.UserId, AuthenticationCode.Trim());
                SetBusyState(false);
            }
        }
        /// <summary>
        /// Only a failed "USER_EXIST_IN_MULTIPLE_ORGANIZATION" response shows the organization
        /// list; every other response shows code entry. The button is recomputed because its rule
        /// depends on the mode.
        /// </summary>
        private void HandleInitialLoginResponse(AuthentcationResult response)
        {
            OrgNameSuggestions = response.OrgCodes;
            GlobalVariables.OrgCodeTwoFact = response.OrgCode;
            IsOrgListVisible = response.Code == "USER_EXIST_IN_MULTIPLE_ORGANIZATION" && !response.IsSuccess;
            IsAuthStackVisible = !IsOrgListVisible;
            ButtonIsEnabled();
        }

        private void HandleRsaVerificationCondition(AuthentcationResult response)
        {
            // Either "not done" code switches to the yellow warning icon; any other code restores
            // the default icon path set in the constructor.
            if (response.Code == "TYPECODE_LOGIN_NOT_DONE" || response.Code == "QR_LOGIN_NOT_DONE")
            {
                WarningImageSource = WarningYellowImageSource;
            }
            else
            {
                WarningImageSource = "\\Image\\Warning-Icon.png";
            }
        }

        private void HandleSkipVersionPageCondition(int version)
        {
            // A positive count leads to the login page, and zero leads to registration.
            var versionPage = new PageReloadEventData
            {
                AppPage = version > 0 ? AppPage.Login : AppPage.Registration,
                IsVersionPageSkip = true
            };
            // Negative counts also lead to registration, since only values above zero choose
            // login.
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(versionPage);
        }

        private void LogoutOthersDevices()
        {
            _eventAggregator.GetEvent<UserLogoutEvent>().Publish(false);
        }

        /// <summary>
        /// Returns false only for a successful response, letting AuthenticateAsync go on to history
        /// and audit. Every failure returns true, so failed attempts are never written to history
        /// or audit here.
        /// </summary>
        private async Task<bool> HandleFailedLoginAsync(AuthentcationResult intialAuthenticationResponse)
        {
            if (intialAuthenticationResponse.IsSuccess)
            {
                return false;
            }

            // For an unknown ZID or SUID, the error is shown for two seconds, the form is cleared,
            // logout status is updated, the user count picks the next page and a logout event is
            // published. With no return here, the code then reaches the shared failure steps
            // below, setting the same message again.
            if (intialAuthenticationResponse.Code == "ZID_DOESNOT_EXIST" || intialAuthenticationResponse.Code == "SUID_DOESNOT_EXIST")
            {
                SetBusyState(false);
                ErrorMessage = intialAuthenticationResponse.ErrorMessage ?? "";

                const int delayMilliseconds = 2000;
                await Task.Delay(delayMilliseconds);

                ResetForm();
                await _userService.UpdateUsersLogoutStatusAsync().ConfigureAwait(true);
                var usersCount = await _userService.GetUsersCountAsync().ConfigureAwait(true);
                LogoutOthersDevices();
                HandleSkipVersionPageCondition(usersCount);
            }

            // A multiple-organization response shows no error and keeps the code, so the later
            // submit from the list can resend it. Any other failure shows the service's message
            // and clears the code.
            ErrorMessage = intialAuthenticationResponse.Code != "USER_EXIST_IN_MULTIPLE_ORGANIZATION"
                ? intialAuthenticationResponse.ErrorMessage ?? ""
                : string.Empty;

            if (intialAuthenticationResponse.Code != "USER_EXIST_IN_MULTIPLE_ORGANIZATION")
            {
                AuthenticationCode = string.Empty;
            }

            SetBusyState(false);
            return true;
        }

        private void Get2FactorSendURLPage(int userId, string authenticationCode)
        {
            ErrorMessage = string.Empty;
            // Publishes the TwoDigitReg page for the given user, carrying the code and this view
            // model's IsAppLatestVersion flag.
            var pageReloadEventData = new PageReloadEventData
            {
                UserId = userId,
                AppPage = AppPage.TwoDigitReg,
                IsLoggedIn = true,
                IsAppLatestVersion = IsAppLatestVersion,
                IsVersionPageSkip = true,
                AuthenticationCode = authenticationCode
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(pageReloadEventData);
        }

        private void TwoFactorLogin(int userId, string authenticationCode)
        {
            ErrorMessage = string.Empty;
            // Same event as Get2FactorSendURLPage, but for the TwoDigitAuth page.
            var pageReloadEventData = new PageReloadEventData
            {
                UserId = userId,
                AppPage = AppPage.TwoDigitAuth,
                IsLoggedIn = true,
                IsAppLatestVersion = IsAppLatestVersion,
                IsVersionPageSkip = true,
                AuthenticationCode = authenticationCode
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(pageReloadEventData);
        }

        protected override void TimerStopEvent()
        {
            // The base timer handling runs first, then the window is minimized.
            base.TimerStopEvent();
            AppWindowState = WindowState.Minimized;
        }

        private static void MoveFocusToNextTextBox(bool focus)
        {
            if (!focus)
            {
                return;
            }

            // Static because it works only through WPF's global keyboard focus; with no focused
            // UIElement nothing moves.
            var focusedElement = Keyboard.FocusedElement as UIElement;
            focusedElement?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private async Task AddAuthHistoryAsync(UserModel userModel, Status status)
        {
            // new Guid(string) throws on a null or malformed ZID or SUID, and AuthenticateAsync's
            // catch turns that into the generic error. CreatedOn uses local time, and Status is
            // stored as the enum name, such as "Success".
            var authHistory = new AuthHistoryEntity
            {
                ZID = new Guid(userModel.ZID),
                SUID = new Guid(userModel.SUID),
                AuthCode = AuthenticationCode,
                CreatedBy = userModel.UserName,
                CreatedOn = DateTime.Now,
                UserPublicKey = userModel.PublicKey,
                Status = status.ToString()
            };
            await _authHistoryLogService.AddAuthHistoryAsync(authHistory).ConfigureAwait(true);
        }

        #endregion
       
    }
}
