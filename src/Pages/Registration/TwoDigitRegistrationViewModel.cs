/*
 * Drives a two-box entry of a two-digit code that completes a login. Each box binds to its own
 * property, and text and key commands move focus or split and clear characters. The boxes are then
 * joined into TwoDigitCode before the submit state or validation is checked. Submitting checks
 * connectivity, looks up the user and sends the trimmed code with AuthenticationCode, UserId and
 * the organisation code for final verification; only a successful check writes an auth history row
 * and an audit entry. A DispatcherTimer started when the control loads limits how long the page
 * waits. Each navigation away goes through UserId_NaviagteTo, which stops that timer before
 * publishing a page reload event.
 */
using Microsoft.Extensions.Logging;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Helpers;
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
using _resource = Solviren.App.Desktop.Resource.ResourceFile;

namespace Solviren.App.Desktop.Pages.Registration
{
    public class TwoDigitRegistrationViewModel : PasscodeViewModelBase
    {
        private readonly IUserService _userService;
        private readonly IAuthHistoryLogService _authHistoryLogService;
        private readonly Prism.Events.IEventAggregator _eventAggregator;
        private readonly ILogger _appLogger;
        /// <summary>
        /// Expected code length, shared by the submit button check, the paste split in
        /// SetTwoDigitCode and the length rule in ValidateForm.
        /// </summary>
        private const int TwoDigitLength = 2;
        private readonly IAuditLogService _auditLogService;

        /// <summary>
        /// Leaves the service fields unset and skips ResetForm, so the code properties start as
        /// null here.
        /// </summary>
        public TwoDigitRegistrationViewModel()
        {

        }
        public TwoDigitRegistrationViewModel(IUserService userService, IAuthHistoryLogService authHistoryLogService, Prism.Events.IEventAggregator eventAggregator, ILoggerFactory logfactory, IAuditLogService auditLogService)
        {
            _userService = userService;
            _authHistoryLogService = authHistoryLogService;
            _eventAggregator = eventAggregator;
            _auditLogService = auditLogService;
            _appLogger = logfactory.CreateLogger(typeof(TwoDigitRegistrationViewModel));
            // Starts both boxes as empty strings rather than null; TwoDigitCode stays null until
            // CombineTwoDigitCode first runs.
            ResetForm();
            WarningImageSource = @"\Image\Warning-Icon.png";
            SuccessImageSource = @"\Image\Vector.png";
        }

        #region ViewModel Properties
        /// <summary>
        /// Null whenever no session is running; TwoDigitPageSessionTimer_End relies on that to make
        /// repeated stops harmless.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _twoDigitPageSessionTimer;
        private string _twoDigitCode1;
        public string TwoDigitCode1
        {
            get { return _twoDigitCode1; }
            set { SetProperty(ref _twoDigitCode1, value); }
        }
        private string _twoDigitCode;
        /// <summary>
        /// Joined value of both boxes, rebuilt by CombineTwoDigitCode; validation and the
        /// verification call read this rather than the boxes.
        /// </summary>
        public string TwoDigitCode
        {
            get { return _twoDigitCode; }
            set { SetProperty(ref _twoDigitCode, value); }
        }
        private string _twoDigitCode2;
        public string TwoDigitCode2
        {
            get { return _twoDigitCode2; }
            set { SetProperty(ref _twoDigitCode2, value); }
        }

        private ICommand _twoDigitCodeCommand;
        private ICommand _authControlLoaded;
        private ICommand _textChangedCommand;
        private ICommand _backSpaceCommand;
        private ICommand _leftKeyPressedCommand;
        private ICommand _rightKeyPressedCommand;
        /// <summary>
        /// Submit runs TwoDigitAuthenticateAsync; AuthControlLoaded only starts the session timer.
        /// </summary>
        public ICommand TwoDigitCodeCommand => _twoDigitCodeCommand ?? (_twoDigitCodeCommand = new AsyncRelayCommand(TwoDigitAuthenticateAsync));

        public ICommand AuthControlLoaded => _authControlLoaded ?? (_authControlLoaded = new RelayCommand(TwoDigitPageSessionTimer_Start));
        public ICommand TextChangedCommand
        {
            get
            {
                if (_textChangedCommand == null)
                {
                    _textChangedCommand = new RelayCommand(SetTwoDigitCode);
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
                    _backSpaceCommand = new RelayCommand(BackSpacePressed);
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
                    // The command argument is dropped, since LeftKeyPressed and RightKeyPressed
                    // are called without one.
                    _leftKeyPressedCommand = new RelayCommand((arg) => LeftKeyPressed());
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
                    _rightKeyPressedCommand = new RelayCommand((arg) => RightKeyPressed());
                }
                return _rightKeyPressedCommand;
            }
        }

        #endregion

        #region method for backspace support
        /// <summary>
        /// The parameter names the bound property of the box that had focus. Backspace in the first
        /// box clears it and moves focus back. In the second box, a filled box is only cleared and
        /// focus stays; an empty box instead clears the first box and moves focus back. For
        /// example, with "4" and "" and backspace in box two, box one becomes "" and focus moves to
        /// the previous control.
        /// </summary>
        private void BackSpacePressed(object obj)
        {
            string propertyName = (string)obj;
            bool isMoveToPreviousControl = false;

            switch (propertyName)
            {
                case "TwoDigitCode1":
                    TwoDigitCode1 = string.Empty;
                    isMoveToPreviousControl = true;
                    break;
                case "TwoDigitCode2":
                    if (String.IsNullOrEmpty(TwoDigitCode2))
                    {
                        isMoveToPreviousControl = true;
                        TwoDigitCode1 = string.Empty;
                    }
                    else
                    {
                        TwoDigitCode2 = string.Empty;
                        isMoveToPreviousControl = false;
                    }
                    break;
            }
            if (isMoveToPreviousControl)
            {
                // Focus moves from whatever element holds keyboard focus, so the view's tab order
                // decides which control counts as previous.
                var focusedControl = Keyboard.FocusedElement as UIElement;
                focusedControl?.MoveFocus(new System.Windows.Input.TraversalRequest(FocusNavigationDirection.Previous));
            }
        }
        #endregion

        #region Support Setter and method
        /// <summary>
        /// Rebuilds TwoDigitCode first so the check sees the current boxes. The button enables only
        /// when the trimmed join is exactly two characters: "7" plus "" stays disabled, "7" plus
        /// "3" enables. Non-digits still count here and are rejected later by ValidateForm.
        /// </summary>
        private void UpdateSubmitButtonState()
        {
            CombineTwoDigitCode();
            IsSubmitBtnEnable = TwoDigitCode.Trim().Length == TwoDigitLength;
        }
        private void SetTwoDigitCode(object obj)
        {
            // Runs before the split below; for a pasted "73" in box one the join is already "73",
            // so splitting it does not change the result.
            UpdateSubmitButtonState();
            string propertyName = (string)obj;
            bool isMoveToNextControl = false;

            #region added for having support for firstcode length inclide of 2 as well
            // Two characters in the first box with the second empty, such as a paste of "73", are
            // split into "7" and "3".
            if (!String.IsNullOrEmpty(TwoDigitCode1) && TwoDigitCode1.Trim().Length == TwoDigitLength && String.IsNullOrEmpty(TwoDigitCode2))
            {
                char[] twodigit = TwoDigitCode1.Trim().ToCharArray();
                TwoDigitCode1 = twodigit[0].ToString();
                TwoDigitCode2 = twodigit[1].ToString();
            }
            else if ((!String.IsNullOrEmpty(TwoDigitCode1)) && TwoDigitCode1.Length > 1 && (!String.IsNullOrEmpty(TwoDigitCode2)))
            {
                TwoDigitCode1 = TwoDigitCode1[0].ToString();
                return;
            }
            #endregion

            // Focus advances only after the first box receives a character; a character in the
            // second box leaves focus where it is.
            switch (propertyName)
            {
                case "TwoDigitCode1":
                    if (!String.IsNullOrEmpty(TwoDigitCode1))
                        isMoveToNextControl = true;
                    break;
                case "TwoDigitCode2":
                    if (!String.IsNullOrEmpty(TwoDigitCode2))
                        isMoveToNextControl = false;
                    break;
            }
            if (isMoveToNextControl)
            {
                var focusedControl = Keyboard.FocusedElement as UIElement;
                focusedControl?.MoveFocus(new System.Windows.Input.TraversalRequest(FocusNavigationDirection.Next));
            }

        }

        /// <summary>
        /// Sets ErrorMessage and returns false on the first rule broken. Empty input gets a
        /// resource message, and any non-digit after trimming or a length under two gets a fixed
        /// message. So "7a" fails the digit check and "7" fails on length.
        /// </summary>
        private Boolean ValidateForm()
        {
            if (string.IsNullOrEmpty(TwoDigitCode))
            {
                ErrorMessage = _resource.Twodigitscodecannotbeleftempty;
                return false;
            }
            else if (TwoDigitCode.Trim().Any(c => !char.IsDigit(c)) || TwoDigitCode.Length < TwoDigitLength)
            {
                ErrorMessage = "Code should be 2 digits";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Does nothing when CheckInternet reports no connection; otherwise clears the message,
        /// joins and validates the code, then verifies it.
        /// </summary>
        async Task TwoDigitAuthenticateAsync()
        {
            if (await CheckInternet())
            {
                ErrorMessage = string.Empty;
                CombineTwoDigitCode();
                if (ValidateForm())
                {
                    Solviren.App.Desktop.Services.Models.UserModel? selectedUser = null;
                    try
                    {
                        // The lookup runs before the busy state is set; selectedUser lives outside
                        // the try so the catch block can pass it to the history writer.
                        selectedUser = await _userService.GetUserByUserIdAsync(UserId).ConfigureAwait(true);
                        SetBusyState(true);
                        // ConfigureAwait(true) keeps continuations on the captured UI context,
                        // where the bound properties and the DispatcherTimer are touched.
                        var authResult = await _userService.FinalLoginVerificationAsync(TwoDigitCode.Trim(), AuthenticationCode, UserId, GlobalVariables.OrgCodeTwoFact).ConfigureAwait(true);
                        // A rejected code shows the service message for two seconds, then
                        // navigates back without writing history or audit entries.
                        if (!authResult.IsSuccess)
                        {
                            ErrorMessage = authResult.ErrorMessage ?? "";
                            await Task.Delay(2000); // Delay for 2 seconds
                            UserId_NaviagteTo(GlobalVariables.SelectedUserDisplayText);
                            SetBusyState(false);
                            return;
                        }
                        ErrorMessage = string.Empty;
                        // Only reached when IsSuccess is true, so message and status always take
                        // their success values from here on.
                        bool isSuccess = authResult.IsSuccess;
                        string message = isSuccess ? "Successfully Logged In" : authResult.ErrorMessage;
                        Status status = isSuccess ? Status.Success : Status.Failed;

                        //Saving Authentication History/Log
                        await AddAuthHistoryAsync(selectedUser, authResult.ErrorMessage, status).ConfigureAwait(true);
                        _auditLogService.AddAuditLog(Services.Enums.Action.Login, message, status, selectedUser.UserName);
                        ResetForm();
                        SetBusyState(false);
                        UserId_NaviagteTo(GlobalVariables.SelectedUserDisplayText);
                    }
                    catch (Exception ex)
                    {
                        // Records a failed history entry where it can and shows the exception
                        // text; the page stays open and the session timer is not stopped here.
                        _appLogger.LogError(ex, "Error at 2FA registration");
                        try
                        {
                            await AddAuthHistoryAsync(selectedUser!, ex.Message, Status.Failed).ConfigureAwait(true);
                        }
                        catch (Exception historyEx)
                        {
                            _appLogger.LogError(historyEx, "Error at 2FA registration");
                        }
                        ErrorMessage = ex.Message;
                    }
                    finally
                    {
                        SetBusyState(false);
                    }
                }
            }
        }
        /// <summary>
        /// Builds a history row from the user's identifiers, parsing ZID and SUID as GUIDs; a
        /// string that is not a GUID makes the Guid constructor throw. CreatedOn uses local time.
        /// </summary>
        private async Task AddAuthHistoryAsync(UserModel selectedUser, string Message, Status status)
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
        private void CombineTwoDigitCode()
        {
            // string.Join treats a null box as empty, so "7" and null join to "7".
            TwoDigitCode = string.Join("", TwoDigitCode1, TwoDigitCode2);

        }
        public override void ResetForm()
        {
            TwoDigitCode1 = string.Empty;
            TwoDigitCode2 = string.Empty;
        }
        /// <summary>
        /// Ends any running timer first so repeated loads do not leave two timers ticking. The
        /// interval is GlobalVariables.TwofactorSession read as seconds; if that conversion throws,
        /// the error is logged and the new timer is never started.
        /// </summary>
        private void StartWaitingToAuthenticateSession()
        {
            try
            {
                TwoDigitPageSessionTimer_End();
                _twoDigitPageSessionTimer = new DispatcherTimer();
                _twoDigitPageSessionTimer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(GlobalVariables.TwofactorSession));
                _twoDigitPageSessionTimer.Tick += TwoDigitPageSessionTimer_Tick;
                _twoDigitPageSessionTimer.Start();
            }
            catch (Exception ex)
            {
                _appLogger.LogError(ex, "Error at 2FA Registration timer");
            }
        }
        /// <summary>
        /// Stops the timer first so the expiry runs once. It then shows the expiry message, waits
        /// two seconds and navigates back before clearing the message. It is async void because it
        /// serves as an event handler.
        /// </summary>
        private async void TwoDigitPageSessionTimer_Tick(object sender, EventArgs e)
        {
            TwoDigitPageSessionTimer_End();
            ErrorMessage = "Validation code expired";
            await Task.Delay(2000); // Delay for 2 seconds
            UserId_NaviagteTo(GlobalVariables.SelectedUserDisplayText);

            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Unhooks the handler before stopping and drops the reference, so a second call returns at
        /// the null check.
        /// </summary>
        private void TwoDigitPageSessionTimer_End()
        {
            if (_twoDigitPageSessionTimer == null)
            {
                return;
            }

            _twoDigitPageSessionTimer.Tick -= TwoDigitPageSessionTimer_Tick;
            _twoDigitPageSessionTimer.Stop();
            _twoDigitPageSessionTimer = null;
        }


        private void TwoDigitPageSessionTimer_Start(object obj)
        {
            StartWaitingToAuthenticateSession();
        }
        /// <summary>
        /// Stops the session timer, then publishes a reload event aimed at the Authentication page.
        /// The event carries the UserId, skips the version page and builds a greeting from the
        /// display text, so "X" becomes "Hello X,".
        /// </summary>
        private void UserId_NaviagteTo(string userName)
        {
            TwoDigitPageSessionTimer_End();

            PageReloadEventData pageReloadEventData = new()
            {
                AppPage = AppPage.Authentication,
                UserId = UserId,
                IsLoggedIn = true,
                UserProfile = "Hello " + userName + @",",
                DoMinimizeApp = false,
                IsAppLatestVersion = IsAppLatestVersion,
                IsVersionPageSkip = true,
                OrgEmailTooltip = userName
            };
            this._eventAggregator.GetEvent<PageReloadEvent>().Publish(pageReloadEventData);
        }
        #endregion
    }
}
