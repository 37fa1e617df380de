/*
 * Drives a page where the user types a two-digit second-factor code into two single-character
 * boxes. On load it fetches the user, enables input and starts a DispatcherTimer whose tick
 * expires the page. Typing, pasting, backspace and arrow keys route through commands that keep the
 * boxes, the combined TwoDigitCode and keyboard focus in step. Submit validates the combined code
 * and sends it to FinalLoginVerificationAsync. Success writes history and audit logs, while
 * failure or expiry publishes a PageReloadEvent back to the Authentication page. Every exit path
 * stops the shared timer through SessionManageTimeReset, so a stale tick cannot fire after the
 * page has moved on.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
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

using static Solviren.App.Desktop.ViewModels.PasscodeViewModelBase;
using Action = Solviren.App.Desktop.Services.Enums.Action;

namespace Solviren.App.Desktop.Pages.Login
{
    public class TwodigitAuthenticationViewModel : PasscodeViewModelBase
    {
        private readonly IUserService _userService;
        private readonly IAuthHistoryLogService _authHistoryLogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _appLogger;
        private readonly IAuditLogService _auditLogService;

        /// <summary>
        /// Used as the expected code length for enabling submit, for validation and for recognising
        /// a paste into the first box.
        /// </summary>
        private const int TwoDigitLength = 2;
        /// <summary>
        /// Null whenever no countdown is active; SessionManageTimeReset stops it and returns it to
        /// null.
        /// </summary>
        private DispatcherTimer _twoDigitPageSessionTimer;
        private string _orgEmail;
        private string _twoDigitCode1;
        private string _twoDigitCode2;
        /// <summary>
        /// Concatenation of both boxes, rebuilt by Combine; this is the value that is validated and
        /// sent for verification.
        /// </summary>
        private string _twoDigitCode;
        private ICommand _twoDigitCodeCommand;
        private bool _isTwoDigitEnabled;
        private ICommand _authControlLoaded;
        private ICommand _textChangedCommand;
        private ICommand _backSpaceCommand;
        private ICommand _leftKeyPressedCommand;
        private ICommand _rightKeyPressedCommand;
        #region Constructor

        /// <summary>
        /// Leaves every service field null and does not call ResetForm.
        /// </summary>
        public TwodigitAuthenticationViewModel() { }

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
            // Starts both boxes as empty strings.
            ResetForm();
            WarningImageSource = @"\Image\Warning-Icon.png";
            SuccessImageSource = @"\Image\Vector.png";


        }
        #endregion

        #region
        public string TwoDigitCode1
        {
            get => _twoDigitCode1;
            set => SetProperty(ref _twoDigitCode1, value);
        }

        public string TwoDigitCode
        {
            get => _twoDigitCode;
            set => SetProperty(ref _twoDigitCode, value);
        }
        public string TwoDigitCode2
        {
            get => _twoDigitCode2;
            set => SetProperty(ref _twoDigitCode2, value);
        }

        public bool IsTwoDigitEnabled
        {
            get => _isTwoDigitEnabled;
            set => SetProperty(ref _isTwoDigitEnabled, value);
        }



        public string OrgEmail
        {
            get => _orgEmail;
            set => SetProperty(ref _orgEmail, value);
        }

        #endregion

        #region Command 
        public ICommand TwoDigitCodeCommand
        {
            get
            {
                // Created on first access and reused afterwards, as are the other command
                // properties below.
                return _twoDigitCodeCommand ??= new AsyncRelayCommand(OnTwoDigitAuthentication);
            }
        }

        public ICommand AuthControlLoaded
        {
            get => _authControlLoaded ?? (_authControlLoaded = new AsyncRelayCommand(OnLoad));
        }

        public ICommand TextChangedCommand
        {
            get => _textChangedCommand ?? (_textChangedCommand = new RelayCommand(OnTextChanged));
        }

        public ICommand BackSpaceCommand
        {
            get => _backSpaceCommand ?? (_backSpaceCommand = new RelayCommand(OnBackSpaceKeyDown));
        }

        public ICommand LeftKeyPressedCommand
        {
            get => _leftKeyPressedCommand ?? (_leftKeyPressedCommand = new RelayCommand((e) => LeftKeyPressed()));
        }

        public ICommand RightKeyPressedCommand
        {
            get => _rightKeyPressedCommand ?? (_rightKeyPressedCommand = new RelayCommand((e) => RightKeyPressed()));
        }


        #endregion

        #region Method
        private async Task OnLoad()
        {
            // ConfigureAwait(true) resumes on the UI thread, which matters because the following
            // lines set bound properties and create a DispatcherTimer bound to the current
            // dispatcher.
            UserModel selectedUser = await _userService.GetUserByUserIdAsync(UserId).ConfigureAwait(true);
            OrgEmail = selectedUser.OrgEmail;
            IsTwoDigitEnabled = true;
            AppWindowState = WindowState.Normal;
            // Any earlier countdown is stopped inside this call before a new one starts.
            TwoDigitSessionTimerSetting();
        }

        #region For two digit code
        /// <summary>
        /// The command parameter is the name of the box that received Backspace. In the first box
        /// the key clears it and moves focus back. In the second box a filled value is cleared and
        /// focus stays; if the box is already empty, the first box is cleared and focus moves back
        /// to it. For example, boxes "4" and "" with Backspace in box 2 leave both boxes empty.
        /// </summary>
        private void OnBackSpaceKeyDown(object e)
        {
            string source = (string)e;
            bool shoulMoveToNext = false;
            switch (source)
            {
                case "TwoDigitCode1":
                    TwoDigitCode1 = string.Empty;
                    shoulMoveToNext = true;
                    break;
                case "TwoDigitCode2":
                    if (!string.IsNullOrEmpty(TwoDigitCode2))
                    {
                        TwoDigitCode2 = string.Empty;
                        shoulMoveToNext = false;
                    }
                    else
                    {
                        shoulMoveToNext = true;
                        TwoDigitCode1 = string.Empty;
                    }
                    break;
            };
            if (shoulMoveToNext)
            {
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }

        // this below method is executing automatic entered code will store in TwoDigitCode.
        private void HandleKeyDown()
        {
            Combine();
            // the above combined methods is used to fire two digit code fields to Code property (consolidated) 
            // and assign it to separate property to do validation
            IsSubmitBtnEnable = TwoDigitCode.Trim().Length == TwoDigitLength;
        }


        private void OnTextChanged(object e)
        {
            // Runs before any splitting: for example, "1" and "2" combine to "12" of length 2 and
            // enable submit, while "1" and "" give length 1 and disable it.
            this.HandleKeyDown();
            string source = (string)e;
            bool shoulMoveToNext = false;
            // Two characters in the first box once trimmed, while the second is empty, means a
            // paste: "12" becomes "1" and "2". TwoDigitCode was combined before this split, and it
            // holds the same characters.
            if (!string.IsNullOrEmpty(TwoDigitCode1)
                 && TwoDigitCode1.Trim().Length == TwoDigitLength
                 && string.IsNullOrEmpty(TwoDigitCode2))//pasted scenario
            {
                char[] text = TwoDigitCode1.Trim().ToCharArray();
                TwoDigitCode1 = text[0].ToString();
                TwoDigitCode2 = text[1].ToString();

            }
            else if (!string.IsNullOrEmpty(TwoDigitCode1) && TwoDigitCode1.Length > 1 && !string.IsNullOrEmpty(TwoDigitCode2))
            {
                TwoDigitCode1 = TwoDigitCode1[0].ToString();
                return;
            }
            // Only a non-empty first box advances focus. Text in the second box never sets the
            // flag, so focus stays there for submit.
            switch (source)
            {
                case "TwoDigitCode1":
                    if (!string.IsNullOrEmpty(TwoDigitCode1))
                    {
                        shoulMoveToNext = true;
                    }
                    break;
                case "TwoDigitCode2":
                    if (!string.IsNullOrEmpty(TwoDigitCode2))
                    {
                        shoulMoveToNext = false;
                    }
                    break;
            };
            if (shoulMoveToNext)
            {
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }


        }


        /// <summary>
        /// Returns false and sets ErrorMessage for an empty code, or for a code that contains a
        /// non-digit after trimming or is shorter than two characters. For example, "1a" and "7"
        /// both get the two-digit message.
        /// </summary>
        private bool ProceedValidation()
        {

            if (string.IsNullOrEmpty(TwoDigitCode))
            {
                ErrorMessage = ResourceFile.Twodigitscodecannotbeleftempty;
                return false;
            }
            else if (TwoDigitCode.Trim().Any(e => !char.IsDigit(e)) || TwoDigitCode.Length < TwoDigitLength)
            {
                ErrorMessage = "Code should be 2 digits";
                return false;
            }
            return true;
        }
        //To merg two code fields values which was entered by user in two diffrent field and assigned it together to code field along with timer
        private async Task OnTwoDigitAuthentication()
        {
            // Recombines here so the submit checks the current box values even if no text-change
            // command ran first.
            Combine();
            if (!ProceedValidation())
                return;


            // When CheckInternet returns false, the method ends here without setting any message
            // itself.
            if (await CheckInternet())
            {
                ErrorMessage = string.Empty;
                UserModel? selectedUser = null;
                try
                {
                    // The user is fetched again so that its identifiers and name are available for
                    // the history and audit entries.
                    selectedUser = await _userService.GetUserByUserIdAsync(UserId).ConfigureAwait(true);
                    OrgEmail = selectedUser.OrgEmail;
                    SetBusyState(true);
                    // Sends the trimmed code together with AuthenticationCode, UserId and
                    // GlobalVariables.OrgCodeTwoFact.
                    AuthentcationResult successModel = await _userService.FinalLoginVerificationAsync(TwoDigitCode.Trim(), AuthenticationCode, UserId, GlobalVariables.OrgCodeTwoFact).ConfigureAwait(true);
                    if (!successModel.IsSuccess)
                    {
                        ErrorMessage = successModel.ErrorMessage ?? "";
                        // Stopping the timer first keeps the expiry tick from also publishing a
                        // reload during the 2-second pause that shows the server message.
                        SessionManageTimeReset(); // stop timer
                        await Task.Delay(2000);
                        AuthErrorEvent(GlobalVariables.SelectedUserDisplayText);
                        SetBusyState(false);
                        return;
                    }
                    ErrorMessage = string.Empty;
                    // The failure case has already returned, so these conditionals resolve to
                    // their success values here.
                    var displayMessage = successModel.IsSuccess ? "Successfully Logged In" : successModel.ErrorMessage;
                    var filedStatus = successModel.IsSuccess ? Status.Success : Status.Failed;
                    var logMessage = successModel.IsSuccess ? "You are successfully logged in" : successModel.ErrorMessage;
                    await AddAuthHistoryLog(selectedUser, successModel.ErrorMessage, filedStatus).ConfigureAwait(true);
                    _auditLogService.AddAuditLog(Action.Login, displayMessage, filedStatus, selectedUser.UserName);
                    ResetForm();
                    SetBusyState(false);

                    // The countdown is stopped after a successful login so that expiry cannot
                    // reload the page afterwards; IsTwoDigitEnabled false then disables further
                    // input.
                    SessionManageTimeReset(); // stop timer
                    ToasterMessage = logMessage;
                    SetToasterTimer();
                    IsTwoDigitEnabled = false;
                }

                catch (Exception ex)
                {
                    // Any exception from fetching, verifying or logging ends here; the countdown
                    // is left running on this path.
                    SetBusyState(false);
                    _appLogger.LogError("Error at 2FA: {message}", ex.Message);

                    try
                    {
                        // If the user fetch itself failed, selectedUser is still null, so this
                        // call throws and is only logged by the inner catch.
                        await AddAuthHistoryLog(selectedUser!, ex.Message, Status.Failed).ConfigureAwait(true);
                    }
                    catch (Exception historyEx)
                    {
                        _appLogger.LogError("Error at 2FA: {message}", historyEx.Message);
                    }
                    ErrorMessage = ex.Message;

                }

            }
        }
        /// <summary>
        /// new Guid throws FormatException when ZID or SUID is not a GUID string; CreatedOn uses
        /// local time, and Status stores the enum name, such as "Failed".
        /// </summary>
        private async Task AddAuthHistoryLog(UserModel selectedUser, string message, Status status) => await _authHistoryLogService.AddAuthHistoryAsync(new AuthHistoryEntity
        {
            ZID = new Guid(selectedUser.ZID),
            SUID = new Guid(selectedUser.SUID),
            AuthCode = AuthenticationCode,
            CreatedBy = selectedUser.UserName,
            CreatedOn = DateTime.Now,
            UserPublicKey = selectedUser.PublicKey,
            Status = status.ToString()
        }).ConfigureAwait(true);
        #endregion

        protected override void TimerStopEvent()
        {
            // After the base handling, this flags the app to minimise and returns to the
            // Authentication page.
            base.TimerStopEvent();
            GlobalVariables.IsMinimize = true;
            AuthErrorEvent(GlobalVariables.SelectedUserDisplayText);

        }


        private void AuthErrorEvent(string logedInUser)
        {
            // Targets the Authentication page for the same UserId; for a display name N the
            // profile text becomes "Hello N,", and the name also serves as the email tooltip.
            var eventArg = new PageReloadEventData() { AppPage = AppPage.Authentication, UserId = UserId, IsLoggedIn = true, UserProfile = "Hello " + logedInUser + ",", DoMinimizeApp = true, IsAppLatestVersion = IsAppLatestVersion, IsVersionPageSkip = true, OrgEmailTooltip = logedInUser };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(eventArg);
        }
        private void Combine()
        {
            // String.Join treats null elements as empty, so "4" and null give "4".
            TwoDigitCode = String.Join("", new string[] { TwoDigitCode1, TwoDigitCode2 });
        }
        public override void ResetForm()
        {
            // TwoDigitCode is not cleared here; it keeps its old value until the next Combine.
            TwoDigitCode1 = string.Empty;
            TwoDigitCode2 = string.Empty;
        }
        #region Time maintenance for two digit validation page
        private void TwoDigitSessionTimerSetting()
        {
            try
            {
                SessionManageTimeReset();
                _twoDigitPageSessionTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(Convert.ToDouble(GlobalVariables.TwofactorSession)),
                };
                _twoDigitPageSessionTimer.Tick += OnTimerTick;
                _twoDigitPageSessionTimer.Start();
            }
            catch (Exception ex)
            {
                _appLogger.LogError("Error at 2FA timer: {message}", ex.Message);
            }

        }

        private async void OnTimerTick(object sender, EventArgs e)
        {
            // Stops and unhooks the timer first, so the tick acts only once per countdown; the
            // expiry message is shown for 2 seconds before the page reload.
            SessionManageTimeReset();
            ErrorMessage = "Validation code expired";
            await Task.Delay(2000);
            AuthErrorEvent(GlobalVariables.SelectedUserDisplayText);
            ErrorMessage = string.Empty;
        }


        private void SessionManageTimeReset()
        {
            if (_twoDigitPageSessionTimer == null)
            {
                return;
            }

            // Unhooks before stopping so the discarded instance can no longer call back; a second
            // call finds null and returns immediately.
            _twoDigitPageSessionTimer.Tick -= OnTimerTick;
            _twoDigitPageSessionTimer.Stop();
            _twoDigitPageSessionTimer = null;
        }

        #endregion




        #endregion
    }
}
