/*
 * Runs a page where the user enters a two-digit second-factor code in two boxes, TwoDigitCode1 and
 * TwoDigitCode2. The text, backspace and arrow commands move focus between the boxes and join them
 * into TwoDigitCode, and submit is enabled only when that code trims to two characters. Submitting
 * checks connectivity, validates the code, loads the user and sends the code with
 * AuthenticationCode and UserId for final verification. Success writes an auth history record and
 * an audit entry, then publishes a reload toward the authentication page; failure shows the
 * service message and redirects after two seconds. A dispatcher timer started when the control
 * loads triggers the same redirect when the session length runs out, and every redirect stops that
 * timer.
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
using Solviren.App.Desktop.Services.Service;
using Solviren.App.Desktop.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Solviren.App.Desktop.Pages.Registration
{
    public class TwoDigitRegistrationViewModel : ViewModelBase
    {
        private readonly IUserService _userService;
        private readonly IAuthHistoryLogService _authHistoryLogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _appLogger;
        /// <summary>
        /// The trimmed length of the joined code must equal this exactly for the submit button to
        /// be enabled.
        /// </summary>
        private const int TwoDigitLength = 2;
        private readonly IAuditLogService _auditLogService;
        /// <summary>
        /// The timer is null until AuthControlLoaded runs, which is why the redirect stops it with
        /// a null-conditional call.
        /// </summary>
        private DispatcherTimer _twoDigitPageSessionTimer;
        private string _twoDigitCode1;
        private string _twoDigitCode2;
        private string _twoDigitCode;
        private ICommand _twoDigitCodeCommand;
        private ICommand _authControlLoaded;
        private ICommand _textChangedCommand;
        private ICommand _backSpaceCommand;
        private ICommand _leftKeyPressedCommand;
        private ICommand _rightKeyPressedCommand;
        /// <summary>
        /// This constructor leaves every service field null; only the other constructor assigns
        /// them.
        /// </summary>
        public TwoDigitRegistrationViewModel() { }
        public TwoDigitRegistrationViewModel(IUserService userService, IAuthHistoryLogService authHistoryLogService, IEventAggregator eventAggregator, ILoggerFactory logfactory, IAuditLogService auditLogService)
        {
            _userService = userService;
            _authHistoryLogService = authHistoryLogService;
            _eventAggregator = eventAggregator;
            _auditLogService = auditLogService;
            // The logger is created from the factory with this type as its category.
            _appLogger = logfactory.CreateLogger(typeof(TwoDigitRegistrationViewModel));
            // Both boxes start empty, so a new instance begins with no code.
            ResetForm();
            WarningImageSource = "\\Image\\Warning-Icon.png";
            SuccessImageSource = "\\Image\\Vector.png";
        }

        public string TwoDigitCode1
        {
            get { return _twoDigitCode1; }
            set
            {
                SetProperty(ref _twoDigitCode1, value, nameof(TwoDigitCode1));
            }
        }

        public string TwoDigitCode
        {
            get { return _twoDigitCode; }
            set
            {
                SetProperty(ref _twoDigitCode, value, nameof(TwoDigitCode));
            }
        }

        public string TwoDigitCode2
        {
            get { return _twoDigitCode2; }
            set
            {
                SetProperty(ref _twoDigitCode2, value, nameof(TwoDigitCode2));
            }
        }

        public ICommand TwoDigitCodeCommand
        {
            get
            {
                // The command is built on first access and cached, so every binding gets the same
                // instance.
                return _twoDigitCodeCommand ??= new AsyncRelayCommand(async () => await TwoDigitAuthenticateAsync());
            }
        }
        public ICommand AuthControlLoaded
        {
            get
            {
                return _authControlLoaded ??= new RelayCommand(cmd =>
                {
                    // The session countdown starts when the view's control has loaded, not when
                    // the view model is constructed.
                    SetTwoDigitMaxSessionTimer();
                });
            }
        }

        public ICommand TextChangedCommand
        {
            get
            {
                return _textChangedCommand ??= new RelayCommand(cmd =>
                {
                    // The command parameter is the name of the box that changed, compared with the
                    // property names in TextChanged.
                    TextChanged(cmd);
                });
            }
        }

        public ICommand BackSpaceCommand
        {
            get
            {
                return _backSpaceCommand ??= new RelayCommand(x =>
                {
                    BackSpacePressed(x);
                });
            }
        }

        public ICommand LeftKeyPressedCommand
        {
            get
            {
                return _leftKeyPressedCommand ??= new RelayCommand(x =>
                {
                    LeftKeyPressed();
                });
            }
        }

        public ICommand RightKeyPressedCommand
        {
            get
            {
                return _rightKeyPressedCommand ??= new RelayCommand(x =>
                {
                    RightKeyPressed();
                });
            }
        }

        /// <summary>
        /// Focus moves to the previous element in tab order; nothing happens when the focused
        /// element is not a UIElement.
        /// </summary>
        private static void LeftKeyPressed()
        {
            UIElement elementWithFocus = System.Windows.Input.Keyboard.FocusedElement as UIElement;
            elementWithFocus?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
        }
        private static void RightKeyPressed()
        {
            UIElement elementWithFocus = System.Windows.Input.Keyboard.FocusedElement as UIElement;
            elementWithFocus?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Backspace in the second box first clears its own digit and keeps focus there. Only when
        /// that box is already empty does it clear the first box and move focus back. Backspace in
        /// the first box clears it and moves focus to the previous element, which may be outside
        /// the code boxes. Any other string matches no case, and a parameter that is not a string
        /// throws on the cast.
        /// </summary>
        private void BackSpacePressed(object name)
        {
            var elementName = (string)name;
            var moveToPrevious = false;
            switch (elementName)
            {
                case "TwoDigitCode1":
                    TwoDigitCode1 = string.Empty;
                    moveToPrevious = true;
                    break;
                case "TwoDigitCode2":
                    if (!string.IsNullOrEmpty(TwoDigitCode2))
                    {
                        TwoDigitCode2 = string.Empty;
                        moveToPrevious = false;
                    }
                    else
                    {
                        moveToPrevious = true;
                        TwoDigitCode1 = string.Empty;
                    }
                    break;
            }
            if (moveToPrevious)
            {
                UIElement elementWithFocus = System.Windows.Input.Keyboard.FocusedElement as UIElement;
                elementWithFocus?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }
        /// <summary>
        /// The code is rebuilt before it is tested, so the button state follows the latest digits.
        /// For example, "4" and "7" join to "47" (length 2, enabled), while "4" and "" give "4"
        /// (disabled).
        /// </summary>
        private void EnableSubmitButton()
        {
            SetTwoDigitCode();
            IsSubmitBtnEnable = TwoDigitCode.Trim().Length == TwoDigitLength;
        }
        /// <summary>
        /// This runs after every edit. It updates the submit state first, then normalises the first
        /// box, and finally decides whether focus moves forward.
        /// </summary>
        private void TextChanged(object name)
        {
            EnableSubmitButton();
            var elementName = (string)name;
            var moveToNext = false;
            // A two-character paste into the first box while the second is empty is spread across
            // both boxes: "58" becomes "5" and "8". The joined code was already "58" when the
            // button state was set.
            if (!string.IsNullOrEmpty(TwoDigitCode1) && TwoDigitCode1.Trim().Length == 2 && string.IsNullOrEmpty(TwoDigitCode2))
            {
                var chars = TwoDigitCode1.Trim().ToCharArray();
                TwoDigitCode1 = chars[0].ToString();
                TwoDigitCode2 = chars[1].ToString();
            }
            else if (!string.IsNullOrEmpty(TwoDigitCode1) && TwoDigitCode1.Length > 1 && !string.IsNullOrEmpty(TwoDigitCode2))
            {
                // When both boxes hold text and the first has more than one character, only its
                // first character is kept. The method then returns without moving focus.
                TwoDigitCode1 = TwoDigitCode1[0].ToString();
                return;
            }
            switch (elementName)
            {
                case "TwoDigitCode1":
                    if (!string.IsNullOrEmpty(TwoDigitCode1))
                    {
                        moveToNext = true;
                    }
                    break;
                case "TwoDigitCode2":
                    if (!string.IsNullOrEmpty(TwoDigitCode2))
                    {
                        moveToNext = false;
                    }
                    break;
            }
            // Focus moves forward only after the first box gets a value; filling the second box
            // leaves focus where it is.
            if (moveToNext)
            {
                UIElement elementWithFocus = System.Windows.Input.Keyboard.FocusedElement as UIElement;
                elementWithFocus?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
        /// <summary>
        /// An empty code gets one message. A non-digit in the trimmed code, or an untrimmed length
        /// below 2, gets another. For example, "4a" fails on the digit check, "7" fails on length,
        /// and "47" passes.
        /// </summary>
        private bool ValidateInput()
        {
            if (string.IsNullOrEmpty(TwoDigitCode))
            {
                ErrorMessage = "Two digits code cannot be left empty";
                return false;
            }
            if (TwoDigitCode.Trim().Any((char c) => !char.IsDigit(c)) || TwoDigitCode.Length < 2)
            {
                ErrorMessage = "Code should be 2 digits";
                return false;
            }
            return true;
        }
        private async Task TwoDigitAuthenticateAsync()
        {
             // When CheckInternet reports false, the method returns before any state changes, and
             // the previous error message stays visible.
             if (!await CheckInternet()) return;
            ErrorMessage = string.Empty;
            SetTwoDigitCode();
            if (!ValidateInput()) return;
            // The user is declared outside the try so the catch can still pass it to the history
            // write.
            UserModel? selectedUser = null;
            try
            {
                // ConfigureAwait(true) resumes on the captured UI context, which the later
                // property updates and event publishing rely on.
                selectedUser = await _userService.GetUserByUserIdAsync(UserId).ConfigureAwait(true);
                SetBusyState(true);
                // The trimmed code is sent along with the inherited AuthenticationCode and UserId
                // and the organisation code from GlobalVariables.
                var authenticationResult = await _userService.FinalLoginVerificationAsync(TwoDigitCode.Trim(), AuthenticationCode, UserId, GlobalVariables.OrgCodeTwoFact).ConfigureAwait(true);
                if (!authenticationResult.IsSuccess)
                {
                    // A failed verification shows the service message (or an empty one) for two
                    // seconds, then redirects without writing history or audit records.
                    ErrorMessage = (authenticationResult.ErrorMessage) ?? "";
                    await Task.Delay(2000);
                    RaisePageRedirectPreviousEvent(GlobalVariables.SelectedUserDisplayText);
                    SetBusyState(false);
                    return;
                }
                ErrorMessage = string.Empty;
                // IsSuccess is true at this point, so the history status is Success and the audit
                // text is the success message.
                var success = authenticationResult.IsSuccess;
                string auditmessage = success ? "Successfully Logged In" : authenticationResult.ErrorMessage!;
                Status authState = success ? Status.Success : Status.Failed;
                // History is written before the audit entry. The form is cleared before the
                // redirect so the boxes are empty on the next visit.
                await SaveAuthHistoryAsync(selectedUser, authenticationResult.ErrorMessage, authState).ConfigureAwait(true);
                SaveAuditLog(auditmessage, authState, selectedUser.UserName);
                ResetForm();
                SetBusyState(false);
                RaisePageRedirectPreviousEvent(GlobalVariables.SelectedUserDisplayText);
            }
            catch (Exception ex)
            {
                // After an exception a failed history record is kept where it can be and the page
                // stays open. The session timer keeps running, so expiry can still redirect.
                _appLogger.LogError(ex, "Error at 2FA registration");
                try
                {
                    // If the user lookup itself threw, selectedUser is still null and the history
                    // write fails; the inner handler catches and logs that failure so the outer
                    // error message is still shown.
                    await SaveAuthHistoryAsync(selectedUser!, ex.Message, Status.Failed).ConfigureAwait(true);
                }
                catch (Exception historyEx)
                {
                    _appLogger.LogError(historyEx, "Error at 2FA registration");
                }
                ErrorMessage = ex.Message;
            }
            finally
            {
                // The busy state is cleared on every exit from the try, including the early return
                // after a failed verification.
                SetBusyState(false);
            }
        }
        /// <summary>
        /// The timer is stopped first so expiry cannot redirect again. The reload then targets the
        /// Authentication page as logged in, and the display text is used for both the greeting and
        /// the email tooltip. For example, "Team" gives the profile "Hello Team,".
        /// </summary>
        private void RaisePageRedirectPreviousEvent(string orgName)
        {
            _twoDigitPageSessionTimer?.Stop();
            var eventData = new PageReloadEventData
            {
                AppPage = AppPage.Authentication,
                UserId = UserId,
                IsLoggedIn = true,
                UserProfile = "Hello " + orgName + ",",
                DoMinimizeApp = false,
                IsAppLatestVersion = IsAppLatestVersion,
                IsVersionPageSkip = true,
                OrgEmailTooltip = orgName
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventData);
        }
        /// <summary>
        /// The entry is recorded as a Login action, with the status stored as the enum name.
        /// </summary>
        private void SaveAuditLog(string info, Status status, string createdBy)
        {
            var auditLogDto = new AuditLogDto
            {
                Action = Services.Enums.Action.Login.ToString(),
                CreatedBy = createdBy,
                Info = info,
                Status = status.ToString()
            };
            _auditLogService.AddAuditLog(auditLogDto);
        }
        /// <summary>
        /// ZID and SUID are parsed with the Guid constructor, so a malformed or null value throws
        /// before anything is saved. CreatedOn uses local time.
        /// </summary>
        private async Task SaveAuthHistoryAsync(UserModel selectedUser, string info, Status status)
        {
            var authHistory = new AuthHistoryEntity
            {
                ZID = new Guid(selectedUser.ZID),
                SUID = new Guid(selectedUser.SUID),
                AuthCode = AuthenticationCode,
                CreatedBy = selectedUser.UserName,
                CreatedOn = DateTime.Now,
                UserPublicKey = selectedUser.PublicKey,
                Status = status.ToString()
            };
            await _authHistoryLogService.AddAuthHistoryAsync(authHistory).ConfigureAwait(true);
        }
        private void SetTwoDigitCode()
        {
            // string.Join treats a null box as empty, so "4" and null give "4".
            var exchange = new[] { TwoDigitCode1, TwoDigitCode2 };
            TwoDigitCode = string.Join("", exchange);
        }
        public override void ResetForm()
        {
            TwoDigitCode1 = string.Empty;
            TwoDigitCode2 = string.Empty;
        }
        /// <summary>
        /// The interval is GlobalVariables.TwofactorSession read as seconds. If the value cannot be
        /// converted, the exception is logged and no timer starts, so the page never expires.
        /// </summary>
        private void SetTwoDigitMaxSessionTimer()
        {
            try
            {
                _twoDigitPageSessionTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(Convert.ToDouble(GlobalVariables.TwofactorSession)),
                };
                _twoDigitPageSessionTimer.Tick += _twoDigitPageSessionTimer_Tick;
                _twoDigitPageSessionTimer.Start();
            }
            catch (Exception ex)
            {
                _appLogger.LogError(ex, "Error at 2FA Registration timer");
            }
        }
        /// <summary>
        /// This is async void because it is an event handler. The expiry message shows for two
        /// seconds, the redirect then stops the timer, and the message is cleared.
        /// </summary>
        private async void _twoDigitPageSessionTimer_Tick(object sender, EventArgs e)
        {
            ErrorMessage = "Validation code expired";
            await Task.Delay(2000);
            RaisePageRedirectPreviousEvent(GlobalVariables.SelectedUserDisplayText);
            ErrorMessage = string.Empty;
        }
    }
}
