/*
 * Verifies a two-character second-factor code that the user types across two input boxes. When the
 * view loads, AuthControlLoaded fetches the user, enables entry and starts a session timer. Text,
 * backspace and arrow-key commands keep the two boxes, the joined TwoDigitCode and keyboard focus
 * in step. Submitting validates the joined code, checks connectivity and sends it with the
 * inherited authentication code and user id for final verification, then records history and audit
 * entries on success. A rejected code, an expired timer or TimerStopEvent publishes a page-reload
 * event that returns to the authentication page.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Solviren.App.Desktop.Pages.Login
{
    public class TwodigitAuthenticationViewModel : ViewModelBase
    {
        private readonly IUserService _userService;
        private readonly IAuthHistoryLogService _authHistoryLogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _appLogger;
        private readonly IAuditLogService _auditLogService;

        /// <summary>
        /// This length is used by the submit-button check, the paste split in TextChanged and
        /// ValidateInput.
        /// </summary>
        private const int TwoDigitLength = 2;
        /// <summary>
        /// The timer is replaced each time the control loads. It is stopped on its first tick and
        /// after a verification result.
        /// </summary>
        private DispatcherTimer _twoDigitPageSessionTimer;
        private string _orgEmail;
        private string _twoDigitCode1;
        private string _twoDigitCode2;
        private string _twoDigitCode;
        private ICommand _twoDigitCodeCommand;
        private bool _isTwoDigitEnabled;
        private ICommand _authControlLoaded;
        private ICommand _textChangedCommand;
        private ICommand _backSpaceCommand;
        private ICommand _leftKeyPressedCommand;
        private ICommand _rightKeyPressedCommand;

        public TwodigitAuthenticationViewModel()
        {
        }

        public TwodigitAuthenticationViewModel(IUserService userService,
            IAuthHistoryLogService authHistoryLogService,
            IEventAggregator eventAggregator,
            ILoggerFactory logfactory,
            IAuditLogService auditLogService)
        {
            _userService = userService;
            _authHistoryLogService = authHistoryLogService;
            _eventAggregator = eventAggregator;
            _auditLogService = auditLogService;
            _appLogger = logfactory.CreateLogger(typeof(TwodigitAuthenticationViewModel));
            // The view model starts with both boxes empty. TwoDigitCode is rebuilt only when
            // SetTwoDigitCode runs.
            ResetForm();
            WarningImageSource = "\\Image\\Warning-Icon.png";
            SuccessImageSource = "\\Image\\Vector.png";
        }

        public string TwoDigitCode1 { get { return _twoDigitCode1; } set { SetProperty(ref _twoDigitCode1, value); } }
        public string TwoDigitCode { get { return _twoDigitCode; } set { SetProperty(ref _twoDigitCode, value); } }
        public string TwoDigitCode2 { get { return _twoDigitCode2; } set { SetProperty(ref _twoDigitCode2, value); } }
        public bool IsTwoDigitEnabled
        {
            get { return _isTwoDigitEnabled; }
            set { SetProperty(ref _isTwoDigitEnabled, value); }
        }
        public string OrgEmail { get { return _orgEmail; } set { SetProperty(ref _orgEmail, value); } }

        public ICommand TwoDigitCodeCommand
        {
            get
            {
                if (_twoDigitCodeCommand == null)
                {
                    _twoDigitCodeCommand = new AsyncRelayCommand(async () =>
                    {
                        await TwoDigitAuthenticateAsync();
                    });
                }

                return _twoDigitCodeCommand;
            }
        }

        public ICommand AuthControlLoaded
        {
            // ConfigureAwait(true) resumes on the UI thread. The property setters rely on this,
            // and so does the DispatcherTimer created in SetTwoDigitMaxSessionTimer, which
            // attaches to the dispatcher of the thread that creates it.
            get => _authControlLoaded ??= new AsyncRelayCommand(async () =>
            {
                var selectedUser = await _userService.GetUserByUserIdAsync(UserId).ConfigureAwait(true);
                OrgEmail = selectedUser.OrgEmail;
                IsTwoDigitEnabled = true;
                AppWindowState = WindowState.Normal;
                SetTwoDigitMaxSessionTimer();
            });
        }

        public ICommand TextChangedCommand
        {
            get
            {
                if (_textChangedCommand == null)
                {
                    // The parameter is expected to be the changed box's name as a string. A value
                    // of another type makes the cast in TextChanged throw, and null falls to the
                    // default case.
                    _textChangedCommand = new RelayCommand(cmd =>
                    {
                        TextChanged(cmd);
                    });
                }

                return _textChangedCommand;
            }
        }

        public ICommand BackSpaceCommand
        {
            get
            {
                if (_backSpaceCommand == null)
                {
                    _backSpaceCommand = new RelayCommand(name =>
                    {
                        BackSpacePressed(name);
                    });
                }
                return _backSpaceCommand;
            }
        }

        public ICommand LeftKeyPressedCommand
        {
            get
            {
                if (_leftKeyPressedCommand == null)
                {
                    _leftKeyPressedCommand = new RelayCommand(name =>
                    {
                        LeftKeyPressed();
                    });
                }
                return _leftKeyPressedCommand;
            }
        }

        public ICommand RightKeyPressedCommand
        {
            get
            {
                if (_rightKeyPressedCommand == null)
                {
                    _rightKeyPressedCommand = new RelayCommand(name =>
                    {
                        RightKeyPressed();
                    });
                }
                return _rightKeyPressedCommand;
            }
        }

        /// <summary>
        /// Both arrow handlers act on whatever element holds keyboard focus, not on this view
        /// model's boxes. Nothing happens when the focused element is not a UIElement.
        /// </summary>
        private static void LeftKeyPressed()
        {
            var focusedElement = Keyboard.FocusedElement as UIElement;
            focusedElement?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
        }

        private static void RightKeyPressed()
        {
            var focusedElement = Keyboard.FocusedElement as UIElement;
            focusedElement?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Backspace in box 1 clears it and steps focus back. In box 2, a filled box is cleared and
        /// focus stays. An already empty box 2 instead clears box 1 and moves focus back, so one
        /// keypress leaves box 2 and erases the previous digit. Any other name does nothing.
        /// </summary>
        private void BackSpacePressed(object name)
        {
            var textboxName = (string)name;
            var isMove = false;
            switch (textboxName)
            {
                case "TwoDigitCode1":
                    TwoDigitCode1 = string.Empty;
                    isMove = true;
                    break;

                case "TwoDigitCode2":
                    if (!string.IsNullOrEmpty(TwoDigitCode2))
                    {
                        TwoDigitCode2 = string.Empty;
                        isMove = false;
                    }
                    else
                    {
                        isMove = true;
                        TwoDigitCode1 = string.Empty;
                    }
                    break;

                default:
                    break;
            }

            if (isMove)
            {
                var focusedElement = Keyboard.FocusedElement as UIElement;
                focusedElement?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }

        /// <summary>
        /// The boxes are joined first so the check sees the current text. For example, "4" and "7"
        /// give "47", which has length 2 and enables the button, while "4" and "" give length 1 and
        /// disable it.
        /// </summary>
        private void EnableSubmitButton()
        {
            SetTwoDigitCode();
            IsSubmitBtnEnable = TwoDigitCode.Trim().Length == TwoDigitLength;
        }

        private void TextChanged(object name)
        {
            // This runs before the paste split below. That order works because "47" in box 1 with
            // box 2 empty already joins to two characters.
            EnableSubmitButton();
            var textboxName = (string)name;
            var isMove = false;

            // Handles two characters, once trimmed, pasted into the first box while the second is
            // empty. "47" becomes "4" and "7".
            if (!string.IsNullOrEmpty(TwoDigitCode1) && TwoDigitCode1.Trim().Length == TwoDigitLength && string.IsNullOrEmpty(TwoDigitCode2))
            {
                var digits = TwoDigitCode1.Trim().ToCharArray();
                TwoDigitCode1 = digits[0].ToString();
                TwoDigitCode2 = digits[1].ToString();
            }
            else if (!string.IsNullOrEmpty(TwoDigitCode1) && TwoDigitCode1.Length > 1 && !string.IsNullOrEmpty(TwoDigitCode2))
            {
                TwoDigitCode1 = TwoDigitCode1[0].ToString();
                return;
            }

            // Focus advances only after box 1 receives a character. Clearing box 1 leaves focus in
            // place, and a change in box 2 never moves focus.
            switch (textboxName)
            {
                case "TwoDigitCode1":
                    if (string.IsNullOrEmpty(TwoDigitCode1))
                        break;

                    isMove = true;
                    break;

                case "TwoDigitCode2":
                    if (!string.IsNullOrEmpty(TwoDigitCode2))
                    {
                        isMove = false;
                    }
                    break;

                default:
                    break;
            }

            if (isMove)
            {
                var focusedElement = Keyboard.FocusedElement as UIElement;
                focusedElement?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private bool ValidateInput()
        {
            // TwoDigitCode comes from SetTwoDigitCode, which the caller runs just before this
            // check.
            if (string.IsNullOrEmpty(TwoDigitCode))
            {
                ErrorMessage = "Two digits code cannot be left empty";
                return false;
            }

            // Non-digits, or fewer than two characters, give the same message.
            if (TwoDigitCode.Trim().Any(c => !char.IsDigit(c)) || TwoDigitCode.Length < TwoDigitLength)
            {
                ErrorMessage = "Code should be 2 digits";
                return false;
            }

            return true;
        }

        private async Task TwoDigitAuthenticateAsync()
        {
            SetTwoDigitCode();
            if (!ValidateInput())
                return;

            // When CheckInternet returns false, the submit ends before any service call.
            if (!await CheckInternet())
                return;

            ErrorMessage = string.Empty;
            UserModel? selectedUser = null;
            try
            {
                // The user is loaded again here so the history and audit entries can use its ids,
                // public key and user name.
                selectedUser = await _userService.GetUserByUserIdAsync(UserId).ConfigureAwait(true);
                OrgEmail = selectedUser.OrgEmail;
                SetBusyState(true);
                // The code is trimmed before it is sent. AuthenticationCode and UserId are
                // inherited state.
                var result = await _userService.FinalLoginVerificationAsync(TwoDigitCode.Trim(), AuthenticationCode, UserId, GlobalVariables.OrgCodeTwoFact).ConfigureAwait(true);
                if (!result.IsSuccess)
                {
                    ErrorMessage = result.ErrorMessage ?? "";
                    // The timer is stopped first so it cannot start a second redirect during the
                    // two-second pause. Busy state is cleared only after the redirect.
                    _twoDigitPageSessionTimer.Stop();
                    await Task.Delay(2000);
                    RaisePageRedirectPreviousEvent(GlobalVariables.SelectedUserDisplayText);
                    SetBusyState(false);
                    return;
                }
                ErrorMessage = String.Empty;
                // Past the check above, IsSuccess is true, so each conditional below takes its
                // success branch.
                var isSuccess = result.IsSuccess;
                var auditmessage = isSuccess ? "Successfully Logged In" : result.ErrorMessage;
                var authState = isSuccess ? Status.Success : Status.Failed;
                var popupMessage = isSuccess ? "You are successfully logged in" : result.ErrorMessage;
                await SaveAuthHistoryAsync(selectedUser, result.ErrorMessage, authState).ConfigureAwait(true);
                SaveAuditLog(auditmessage, authState, selectedUser.UserName);
                // After success, the boxes are cleared and the timer is stopped so it cannot
                // redirect later. A toaster message is shown and input is disabled.
                ResetForm();
                SetBusyState(false);
                _twoDigitPageSessionTimer.Stop();
                ToasterMessage = popupMessage;
                SetToasterTimer();
                IsTwoDigitEnabled = false;
            }
            catch (Exception e)
            {
                SetBusyState(false);
                // On an exception, only the message is logged and a Failed history row is saved
                // where it can be. The page stays open and the timer keeps running.
                _appLogger.LogError("Error at 2FA: {message}", e.Message);
                // If the exception came from the user lookup, selectedUser is still null and
                // SaveAuthHistoryAsync throws on it. This inner catch logs that second error
                // rather than letting it escape the command.
                try
                {
                    await SaveAuthHistoryAsync(selectedUser!, e.Message, Status.Failed).ConfigureAwait(true);
                }
                catch (Exception historyEx)
                {
                    _appLogger.LogError("Error at 2FA: {message}", historyEx.Message);
                }
                ErrorMessage = e.Message;
            }
        }

        protected override void TimerStopEvent()
        {
            // After the base handling, the global minimise flag is set and the user is sent back
            // through the same reload event used for rejections and expiry.
            base.TimerStopEvent();
            GlobalVariables.IsMinimize = true;
            RaisePageRedirectPreviousEvent(GlobalVariables.SelectedUserDisplayText);
        }

        private void RaisePageRedirectPreviousEvent(string orgName)
        {
            // The argument fills both the greeting and the tooltip, so a value X gives the profile
            // text "Hello X,". The event also marks the user as logged in, asks the app to
            // minimise and skips the version page.
            var data = new PageReloadEventData
            {
                AppPage = AppPage.Authentication,
                UserId = UserId,
                IsLoggedIn = true,
                UserProfile = "Hello " + orgName + ",",
                DoMinimizeApp = true,
                IsAppLatestVersion = IsAppLatestVersion,
                IsVersionPageSkip = true,
                OrgEmailTooltip = orgName
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(data);
        }

        private void SaveAuditLog(string info, Status status, string createdBy)
        {
            // The action is always Login, and the status is the enum name, such as Success or
            // Failed.
            var auditData = new AuditLogDto
            {
                Action = Services.Enums.Action.Login.ToString(),
                CreatedBy = createdBy,
                Info = info,
                Status = status.ToString()
            };

            _auditLogService.AddAuditLog(auditData);
        }

        private async Task SaveAuthHistoryAsync(UserModel selectedUser, string info, Status status)
        {
            // new Guid(string) throws FormatException when ZID or SUID is not a valid GUID string
            // and ArgumentNullException when it is null. These errors reach the caller. CreatedOn
            // uses local time.
            var model = new AuthHistoryEntity()
            {
                ZID = new Guid(selectedUser.ZID),
                SUID = new Guid(selectedUser.SUID),
                AuthCode = AuthenticationCode,
                CreatedBy = selectedUser.UserName,
                CreatedOn = DateTime.Now,
                UserPublicKey = selectedUser.PublicKey,
                Status = status.ToString()
            };
            await _authHistoryLogService.AddAuthHistoryAsync(model).ConfigureAwait(true);
        }

        private void SetTwoDigitCode()
        {
            // string.Join treats null items as empty, so "4" and null give "4", while "4" and "7"
            // give "47".
            TwoDigitCode = string.Join("", TwoDigitCode1, TwoDigitCode2);
        }

        public override void ResetForm()
        {
            // Only the boxes are cleared. TwoDigitCode keeps its old value until SetTwoDigitCode
            // next runs.
            TwoDigitCode1 = string.Empty;
            TwoDigitCode2 = string.Empty;
        }

        private void SetTwoDigitMaxSessionTimer()
        {
            try
            {
                // The previous timer is stopped before it is replaced, so a reload cannot leave
                // two timers that would each redirect.
                _twoDigitPageSessionTimer?.Stop();
                _twoDigitPageSessionTimer = new DispatcherTimer();
                _twoDigitPageSessionTimer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(GlobalVariables.TwofactorSession));
                _twoDigitPageSessionTimer.Tick += _twoDigitPageSessionTimer_Tick;
                _twoDigitPageSessionTimer.Start();
            }
            catch (Exception e)
            {
                _appLogger.LogError("Error at 2FA timer: {message}", e.Message);
            }
        }

        private async void _twoDigitPageSessionTimer_Tick(object sender, EventArgs e)
        {
            // No longer receive 2FA
            _twoDigitPageSessionTimer.Stop();
            // The expiry message shows for two seconds, then the reload event leaves the page and
            // the message is cleared. Because the handler is async void, it returns to the
            // dispatcher at the await, so the UI stays responsive during the pause.
            ErrorMessage = "Validation code expired";
            await Task.Delay(2000);
            RaisePageRedirectPreviousEvent(GlobalVariables.SelectedUserDisplayText);
            ErrorMessage = string.Empty;
        }
    }
}
