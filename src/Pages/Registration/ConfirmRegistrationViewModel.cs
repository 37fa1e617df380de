/*
 * A view model for a registration confirmation screen where a six-digit PIN is typed one digit per
 * field into six PIN fields, then repeated in six confirmation fields. Each field change arrives
 * through PassCodeChanged with the field's name. PassCodeChangedAsync rejects non-digits, enables
 * the next field, moves keyboard focus forward and checks each confirmation digit against the PIN
 * digit in the same position. UpdateSubmitButtonState joins the digits into Password and
 * ConfirmPassword and applies the PIN rules. Filling the last confirmation field while submit is
 * enabled calls SignUp, and TimerStopEvent or PopupCloseClickEvent then publish a PageReloadEvent
 * for the login page.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.ViewModels;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Solviren.App.Desktop.Pages.Registration
{
    public class ConfirmRegistrationViewModel : PasscodeViewModelBase
    {
        private readonly IUserService _userService;
        private readonly IAuditLogService _auditLogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger;

        /// <summary>
        /// Number of digit fields in each row; UpdateSubmitButtonState, ValidatePin and CanSignUp
        /// all compare joined lengths against it.
        /// </summary>
        private const int PinLength = 6;

        /// <summary>
        /// Matches an empty string as well as any run of digits, so a field that was just cleared
        /// passes and only a non-digit fails. Regex.IsMatch throws on null, so the digit fields
        /// must hold strings, which ResetForm ensures.
        /// </summary>
        readonly Regex regex = new Regex("^[0-9]*$");
        /// <summary>
        /// Matches any digit followed by the same digit twice more: "122234" matches on "222",
        /// while "112233" does not match, because no digit appears three times in a row.
        /// </summary>
        readonly Regex RegexRepeatNumber = new Regex(@"(\d)\1{2}");

        /// <summary>
        /// Filled by GetPassword from Pass1 to Pass6, and sent as the registration password by
        /// SignUp.
        /// </summary>
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        /// <summary>
        /// Filled by GetConfirmPassword from Cpass1 to Cpass6; it is compared with Password only in
        /// CanSignUp.
        /// </summary>
        public string ConfirmPassword
        {
            get => _confirmPassword;
            set => SetProperty(ref _confirmPassword, value);
        }
        /// <summary>
        /// Each PIN field holds a single entry; PassCodeChangedAsync and InputTextBackSpace address
        /// these fields by their property names.
        /// </summary>
        private string _pass1;
        public string Pass1
        {
            get => _pass1;
            set => SetProperty(ref _pass1, value);
        }
        private string _pass2;
        public string Pass2
        {
            get => _pass2;
            set => SetProperty(ref _pass2, value);
        }
        private string _pass3;
        public string Pass3
        {
            get => _pass3;
            set => SetProperty(ref _pass3, value);
        }
        private string _pass4;
        public string Pass4
        {
            get => _pass4;
            set => SetProperty(ref _pass4, value);
        }
        private string _pass5;
        public string Pass5
        {
            get => _pass5;
            set => SetProperty(ref _pass5, value);
        }
        private string _pass6;
        public string Pass6
        {
            get => _pass6;
            set => SetProperty(ref _pass6, value);
        }
        /// <summary>
        /// Confirmation fields, matched position by position against Pass1 to Pass6 as they change.
        /// </summary>
        private string _cpass1;
        public string Cpass1
        {
            get => _cpass1;
            set => SetProperty(ref _cpass1, value);
        }
        private string _cpass2;
        public string Cpass2
        {
            get => _cpass2;
            set => SetProperty(ref _cpass2, value);
        }
        private string _cpass3;
        public string Cpass3
        {
            get => _cpass3;
            set => SetProperty(ref _cpass3, value);
        }
        private string _cpass4;
        public string Cpass4
        {
            get => _cpass4;
            set => SetProperty(ref _cpass4, value);
        }
        private string _cpass5;
        public string Cpass5
        {
            get => _cpass5;
            set => SetProperty(ref _cpass5, value);
        }
        private string _cpass6;
        public string Cpass6
        {
            get => _cpass6;
            set => SetProperty(ref _cpass6, value);
        }
        /// <summary>
        /// ShowHideConfirmPasswordPin compares this value with HideimageSource to decide which way
        /// to toggle.
        /// </summary>
        private string _showHidePasswordConfirmImageSource;
        public string ShowHidePasswordConfirmImageSource
        {
            get => _showHidePasswordConfirmImageSource;
            set => SetProperty(ref _showHidePasswordConfirmImageSource, value);
        }
        /// <summary>
        /// Kept opposite to IsTextConfirmPasswordVisible by the load handler and the toggle, so
        /// only one of the two representations of the confirmation row is visible.
        /// </summary>
        private bool _isConfirmPasswordVisible;
        public bool IsConfirmPasswordVisible
        {
            get => _isConfirmPasswordVisible;
            set => SetProperty(ref _isConfirmPasswordVisible, value);
        }
        private bool _isTextConfirmPasswordVisible;
        public bool IsTextConfirmPasswordVisible
        {
            get => _isTextConfirmPasswordVisible;
            set => SetProperty(ref _isTextConfirmPasswordVisible, value);
        }

        /// <summary>
        /// Last value of Cpass6 seen by the auto-submit step. It is used to tell a shrinking field
        /// apart from a new entry, so erasing the final digit does not resubmit.
        /// </summary>
        private string previousCpass6 = string.Empty;


        /// <summary>
        /// Leaves the services unset and does not call ResetForm, so the digit fields stay null in
        /// this case.
        /// </summary>
        public ConfirmRegistrationViewModel()
        {
        }
        /// <summary>
        /// Sets the icon paths that the toggles compare against, starts both rows masked, and calls
        /// ResetForm last so all twelve digit fields are empty strings before any regex check runs.
        /// </summary>
        public ConfirmRegistrationViewModel(IUserService userService, IAuditLogService auditLogService, IEventAggregator eventAggregator, ILogger<ConfirmRegistrationViewModel> logger)
        {
            _userService = userService;
            _eventAggregator = eventAggregator;
            _logger = logger;
            _auditLogService = auditLogService;

            ShowPcodeImageSource = "\\Image\\Passcode-show.ico";
            HideimageSource = "\\Image\\Passcode-hide.ico";
            WarningImageSource = "\\Image\\Warning-Icon.png";
            SuccessImageSource = "\\Image\\Vector.png";
            IsPasswordVisible = true;
            IsConfirmPasswordVisible = true;

            ResetForm();
        }

        private ICommand _registrationControlLoaded;
        public ICommand RegistrationControlLoaded
        {
            get
            {
                // Created on first access and cached, so the same command instance is returned
                // each time.
                return _registrationControlLoaded ?? (_registrationControlLoaded = new AsyncRelayCommand(RegistrationControlLoadedAsync));
            }
        }

        /// <summary>
        /// Each load forces both rows back to masked, with the hide icon, whatever the toggles were
        /// left at. Since the icon equals HideimageSource afterwards, the first toggle click
        /// reveals the digits. Nothing is awaited, so the method completes synchronously.
        /// </summary>
        private async Task RegistrationControlLoadedAsync()
        {
            ShowHidePasswordConfirmImageSource = HideimageSource;
            ShowHidePasswordImageSource = HideimageSource;


            IsTextPasswordVisible = false;
            IsPasswordVisible = true;
            IsTextConfirmPasswordVisible = false;
            IsConfirmPasswordVisible = true;

        }
        private string _password;
        private string _confirmPassword;


        private ICommand _leftKeyPressedCommand;
        public ICommand LeftKeyPressedCommand
        {
            get
            {
                if (_leftKeyPressedCommand == null)
                {
                    // The command parameter is ignored.
                    _leftKeyPressedCommand = new RelayCommand(param => LeftKeyPressed());
                }
                return _leftKeyPressedCommand;
            }
        }

        private ICommand _rightKeyPressedCommand;
        public ICommand RightKeyPressedCommand
        {
            get
            {
                if (_rightKeyPressedCommand == null)
                {
                    _rightKeyPressedCommand = new RelayCommand(param => RightKeyPressed());
                }
                return _rightKeyPressedCommand;
            }
        }


        private ICommand _signUpCommand;

        public ICommand SignUpCommand
        {
            get
            {
                if (_signUpCommand == null)
                {
                    // This path calls SignUp directly, without the auto-submit checks in
                    // PassCodeChangedAsync; SignUp still rebuilds both strings and runs CanSignUp.
                    _signUpCommand = new AsyncRelayCommand(SignUp);
                }
                return _signUpCommand;
            }
        }

        private ICommand _passcodeChanged;

        public ICommand PassCodeChanged
        {
            get
            {
                if (_passcodeChanged == null)
                {
                    // The parameter passed by the command is the name of the field that changed,
                    // for example "Cpass3".
                    _passcodeChanged = new RelayCommand(InputIndexChangedEvents);
                }

                return _passcodeChanged;
            }
        }
        /// <summary>
        /// RelayCommand takes a synchronous delegate, so this handler is async void. The command
        /// returns before PassCodeChangedAsync finishes.
        /// </summary>
        private async void InputIndexChangedEvents(object cmd)
        {
            await PassCodeChangedAsync(cmd);
        }
        /// <summary>
        /// The parameter is cast to string, so any other type throws InvalidCastException, and a
        /// name that matches no case changes nothing beyond the submit state. The submit state and
        /// ErrorMessage are recomputed first from the current field values; the cases may then set
        /// the mismatch message on top.
        /// </summary>
        private async Task PassCodeChangedAsync(object name)
        {
            UpdateSubmitButtonState();
            bool isMoveToNextControl = false;

            switch ((string)name)
            {
                case "Pass1":
                    // A filled field enables the next one and marks focus to move forward after
                    // the switch.
                    if (!string.IsNullOrEmpty(Pass1))
                    {
                        isMoveToNextControl = true;
                        IsEnabledPass2 = true;
                    }
                    else
                    {
                        // An emptied field disables the next one only when that field is empty
                        // too. For example, with Pass2 = "7", clearing Pass1 keeps Pass2 enabled,
                        // so the digit already typed stays reachable.
                        if (string.IsNullOrEmpty(Pass2))
                        {
                            IsEnabledPass2 = false;
                            isMoveToNextControl = false;
                        }
                    }
                    // A non-digit is wiped and the method returns before the focus move, so the
                    // cursor stays on the field to be retyped.
                    if (!regex.IsMatch(Pass1))
                    {
                        Pass1 = string.Empty;
                        return;
                    }
                    break;
                case "Pass2":
                    if (!string.IsNullOrEmpty(Pass2))
                    {
                        isMoveToNextControl = true;
                        IsEnabledPass3 = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Pass3))
                        {
                            IsEnabledPass3 = false;
                            isMoveToNextControl = false;
                        }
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
                        isMoveToNextControl = true;
                        IsEnabledPass4 = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Pass4))
                        {
                            IsEnabledPass4 = false;
                            isMoveToNextControl = false;
                        }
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
                        isMoveToNextControl = true;
                        IsEnabledPass5 = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Pass5))
                        {
                            IsEnabledPass5 = false;
                            isMoveToNextControl = false;
                        }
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
                        isMoveToNextControl = true;
                        IsEnabledPass6 = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Pass6))
                        {
                            IsEnabledPass6 = false;
                            isMoveToNextControl = false;
                        }
                    }
                    if (!regex.IsMatch(Pass5))
                    {
                        Pass5 = string.Empty;
                        return;
                    }
                    break;
                // The last PIN field has no next field to enable, so focus does not move forward
                // from here.
                case "Pass6":
                    if (!regex.IsMatch(Pass6))
                    {
                        Pass6 = string.Empty;
                        return;
                    }
                    break;
                // Same enabling rules as the PIN row, plus a check that this digit equals the
                // digit at the same position in the PIN row. A match does not clear the message;
                // GetPassword already reset it at the start of this call.
                case "Cpass1":
                    if (!string.IsNullOrEmpty(Cpass1))
                    {
                        isMoveToNextControl = true;
                        IsEnabledCPass2 = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Cpass2))
                        {
                            IsEnabledCPass2 = false;
                            isMoveToNextControl = false;
                        }
                    }
                    if (!regex.IsMatch(Cpass1))
                    {
                        Cpass1 = string.Empty;
                        return;
                    }
                    else if (!Equals(Pass1, Cpass1))
                        PasswordMismatch();
                    break;
                case "Cpass2":
                    if (!string.IsNullOrEmpty(Cpass2))
                    {
                        isMoveToNextControl = true;
                        IsEnabledCPass3 = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Cpass3))
                        {
                            IsEnabledCPass3 = false;
                            isMoveToNextControl = false;
                        }
                    }
                    if (!regex.IsMatch(Cpass2))
                    {
                        Cpass2 = string.Empty;
                        return;
                    }
                    else if (!Equals(Pass2, Cpass2))
                        PasswordMismatch();
                    break;
                case "Cpass3":
                    if (!string.IsNullOrEmpty(Cpass3))
                    {
                        isMoveToNextControl = true;
                        IsEnabledCPass4 = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Cpass4))
                        {
                            IsEnabledCPass4 = false;
                            isMoveToNextControl = false;
                        }
                    }
                    if (!regex.IsMatch(Cpass3))
                    {
                        Cpass3 = string.Empty;
                        return;
                    }
                    else if (!Equals(Pass3, Cpass3))
                        PasswordMismatch();
                    break;
                case "Cpass4":
                    if (!string.IsNullOrEmpty(Cpass4))
                    {
                        isMoveToNextControl = true;
                        IsEnabledCPass5 = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Cpass5))
                        {
                            IsEnabledCPass5 = false;
                            isMoveToNextControl = false;
                        }
                    }
                    if (!regex.IsMatch(Cpass4))
                    {
                        Cpass4 = string.Empty;
                        return;
                    }
                    else if (!Equals(Pass4, Cpass4))
                        PasswordMismatch();
                    break;
                case "Cpass5":
                    if (!string.IsNullOrEmpty(Cpass5))
                    {
                        isMoveToNextControl = true;
                        IsEnabledCPass6 = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Cpass6))
                        {
                            IsEnabledCPass6 = false;
                            isMoveToNextControl = false;
                        }
                    }
                    if (!regex.IsMatch(Cpass5))
                    {
                        Cpass5 = string.Empty;
                        return;
                    }
                    else if (!Equals(Pass5, Cpass5))
                        PasswordMismatch();
                    break;
                // After the digit and mismatch checks, the last confirmation field also drives
                // automatic submission.
                case "Cpass6":
                    if (!regex.IsMatch(Cpass6))
                    {
                        Cpass6 = string.Empty;
                        return;
                    }
                    else
                    {
                        if (!Equals(Pass6, Cpass6))
                            PasswordMismatch();
                    }

                    //Password submit functionality
                    if (Cpass6.Length < previousCpass6.Length || !IsSubmitBtnEnable)
                    {
                        previousCpass6 = Cpass6;
                        break;
                    }
                    // Marks busy and disables submit before the first await, so another Cpass6
                    // change arriving during the network check sees IsSubmitBtnEnable false and
                    // skips.
                    SetBusyState(true);
                    IsSubmitBtnEnable = false;
                    var isInternetAvailable = await _networkMonitor.IsInternetAvailable();
                    previousCpass6 = Cpass6;
                    // When offline, the button state is recomputed, so a valid PIN re-enables
                    // submit for another attempt.
                    if (isInternetAvailable)
                        await SignUp();
                    else
                        UpdateSubmitButtonState();
                    // SignUp also sets and clears the busy state itself; this call clears the flag
                    // once both steps end.
                    SetBusyState(false);
                    break;
            }

            // Focus moves from whatever element currently has keyboard focus to the next in
            // traversal order, not to a named field.
            if (isMoveToNextControl)
            {
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)); // Move Cursor next item
            }

        }
        private ICommand _backSpaceCommand;

        public ICommand BackSpaceCommand
        {
            get
            {
                if (_backSpaceCommand == null)
                {
                    _backSpaceCommand = new RelayCommand(BackSpace);
                }
                return _backSpaceCommand;
            }
        }
        /// <summary>
        /// The parameter is the name of the field where backspace was pressed.
        /// </summary>
        private void BackSpace(object e)
        {
            InputTextBackSpace(e);
        }

        /// <summary>
        /// If the field has a digit, it is cleared and focus stays. If it is already empty, the
        /// previous field is cleared and focus moves back. For example, backspace on an empty Pass3
        /// clears Pass2 and moves focus to Pass2.
        /// </summary>
        private void InputTextBackSpace(object name)
        {
            bool isPrevious = false;

            switch ((string)name)
            {
                // The first field has no previous one, so it is only cleared and focus never
                // moves.
                case "Pass1":
                    Pass1 = string.Empty;
                    break;
                case "Pass2":
                    if (!string.IsNullOrEmpty(Pass2))
                    {
                        Pass2 = string.Empty;
                        isPrevious = false;
                    }
                    else
                    {
                        isPrevious = true;
                        Pass1 = string.Empty;
                    }
                    break;
                case "Pass3":
                    if (!string.IsNullOrEmpty(Pass3))
                    {
                        Pass3 = string.Empty;
                        isPrevious = false;
                    }
                    else
                    {
                        isPrevious = true;
                        Pass2 = string.Empty;
                    }
                    break;
                case "Pass4":
                    if (!string.IsNullOrEmpty(Pass4))
                    {
                        Pass4 = string.Empty;
                        isPrevious = false;
                    }
                    else
                    {
                        isPrevious = true;
                        Pass3 = string.Empty;
                    }
                    break;
                case "Pass5":
                    if (!string.IsNullOrEmpty(Pass5))
                    {
                        Pass5 = string.Empty;
                        isPrevious = false;
                    }
                    else
                    {
                        isPrevious = true;
                        Pass4 = string.Empty;
                    }
                    break;
                case "Pass6":
                    if (!string.IsNullOrEmpty(Pass6))
                    {
                        Pass6 = string.Empty;
                        isPrevious = false;
                    }
                    else
                    {
                        isPrevious = true;
                        Pass5 = string.Empty;
                    }
                    break;
                // The first confirmation field, like Pass1, is only cleared; focus is not sent
                // back into the PIN row.
                case "Cpass1":
                    Cpass1 = string.Empty;
                    break;
                case "Cpass2":
                    if (!string.IsNullOrEmpty(Cpass2))
                    {
                        Cpass2 = string.Empty;
                        isPrevious = false;
                    }
                    else
                    {
                        isPrevious = true;
                        Cpass1 = string.Empty;
                    }
                    break;
                case "Cpass3":
                    if (!string.IsNullOrEmpty(Cpass3))
                    {
                        Cpass3 = string.Empty;
                        isPrevious = false;
                    }
                    else
                    {
                        isPrevious = true;
                        Cpass2 = string.Empty;
                    }
                    break;
                case "Cpass4":
                    if (!string.IsNullOrEmpty(Cpass4))
                    {
                        Cpass4 = string.Empty;
                        isPrevious = false;
                    }
                    else
                    {
                        isPrevious = true;
                        Cpass3 = string.Empty;
                    }
                    break;
                case "Cpass5":
                    if (!string.IsNullOrEmpty(Cpass5))
                    {
                        Cpass5 = string.Empty;
                        isPrevious = false;
                    }
                    else
                    {
                        isPrevious = true;
                        Cpass4 = string.Empty;
                    }
                    break;
                case "Cpass6":
                    if (!string.IsNullOrEmpty(Cpass6))
                    {
                        Cpass6 = string.Empty;
                        isPrevious = false;
                    }
                    else
                    {
                        isPrevious = true;
                        Cpass5 = string.Empty;
                    }
                    break;
            }

            // Focus moves back from the currently focused element in traversal order, which
            // matches the field cleared above.
            if (isPrevious)
            {
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)); // Move Cursor previous item
            }
        }

        /// <summary>
        /// Enables submit only when the PIN has no digit repeated three times in a row, no
        /// ascending run of three, at least three distinct digits, and both trimmed strings are six
        /// long. For example, "135792" passes, "123579" fails on "123", and "112112" fails with two
        /// distinct digits. The &amp;&amp; chain short-circuits, so a later check only sets its
        /// error message when every earlier check passed. Equality of the two rows is left to
        /// CanSignUp.
        /// </summary>
        private void UpdateSubmitButtonState()
        {
            GetPassword();
            GetConfirmPassword();
            IsSubmitBtnEnable = !IsConsecutiveDuplicates(Password)
                && !ContainsAscendingRun(Password)
                && ValidatePin(Password)
                && Password.Trim().Length == PinLength
                && ConfirmPassword.Trim().Length == PinLength;
        }

        /// <summary>
        /// Clears ErrorMessage on every call, so each change starts from no error. Null fields
        /// interpolate as empty, so the joined length counts only filled fields.
        /// </summary>
        public void GetPassword()
        {
            ErrorMessage = "";
            Password = $"{Pass1}{Pass2}{Pass3}{Pass4}{Pass5}{Pass6}";
            if (Password.Length > 0)
            {
                if (IsConsecutiveDuplicates(Password))
                    ErrorMessage = ResourceFile.Message_PinEntry_NotValid;
            }
        }

        /// <summary>
        /// True when any digit appears three times in a row, as matched by RegexRepeatNumber.
        /// </summary>
        private bool IsConsecutiveDuplicates(string Pin)
        {
            return RegexRepeatNumber.IsMatch(Pin);
        }

        /// <summary>
        /// Length is read from the Password property; the one caller passes Password, so both refer
        /// to the same string. Returns false, with no message, for anything other than six
        /// characters.
        /// </summary>
        private bool ValidatePin(string pin)
        {
            if (Password.Length == PinLength)
            {
                int minimumDigits = 3;
                // Counts distinct characters: "121212" has two, which is below three, so it is
                // rejected with the invalid-PIN message.
                if(pin.ToCharArray().Distinct().Count() < minimumDigits)
                {
                    ErrorMessage = ResourceFile.Message_PinEntry_NotValid;
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each position from index 2, the PIN is flagged when both of the two previous steps
        /// rise by exactly one character code. In "901234" the check at index 3 sees '0','1','2'
        /// and flags it. Descending runs like "321" and wraps like "890" are not flagged, because
        /// '0' - '9' is -9.
        /// </summary>
        private bool ContainsAscendingRun(string pin)
        {
            bool hasIncrement = pin.Select((c, i) => i >= 2 && c - pin[i - 1] == 1 && pin[i - 1] - pin[i - 2] == 1).Any(b => b);
            if (hasIncrement)
            {
                ErrorMessage = ResourceFile.Message_PinEntry_NotValid;
            }
            return hasIncrement;
        }
        /// <summary>
        /// Unlike GetPassword, this leaves ErrorMessage untouched.
        /// </summary>
        public void GetConfirmPassword()
        {
            ConfirmPassword = $"{Cpass1}{Cpass2}{Cpass3}{Cpass4}{Cpass5}{Cpass6}";
        }

        /// <summary>
        /// Checks run in order and the first failure sets its message: either field empty, then the
        /// two strings differ, then a letter or fewer than six characters. The repeat,
        /// ascending-run and distinct-digit rules are not rechecked here; they feed
        /// IsSubmitBtnEnable.
        /// </summary>
        private bool CanSignUp()
        {
            if (string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(ConfirmPassword))
            {
                ErrorMessage = ResourceFile.Error_PasswordShouldDigits;
                return false;
            }

            if (!string.Equals(Password, ConfirmPassword))
            {
                ErrorMessage = ResourceFile.Error_PinMismatch;
                return false;
            }

            // For example, "12345" fails on length and gets the digits-only message, not the
            // mismatch message.
            if (Password.Any(char.IsLetter) || Password.Length < PinLength)
            {
                ErrorMessage = ResourceFile.Error_PasswordShouldDigits;
                return false;
            }

            return true;
        }

        private ICommand _showHidePasswordCommand;

        public ICommand ShowHidePasswordCommand
        {
            get
            {
                if (_showHidePasswordCommand == null)
                {
                    _showHidePasswordCommand = new RelayCommand(ShowHidePassword);
                }
                return _showHidePasswordCommand;
            }
        }
        private void ShowHidePassword(object e)
        {
            ShowHidePasswordPin();
        }

        /// <summary>
        /// The icon acts as the state: while it equals HideimageSource, the row is masked and is
        /// switched to plain text; otherwise it goes back to masked.
        /// </summary>
        private void ShowHidePasswordPin()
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

        private ICommand _showHideConfirmPasswordCommand;

        public ICommand ShowHideConfirmPasswordCommand
        {
            get
            {
                if (_showHideConfirmPasswordCommand == null)
                {
                    _showHideConfirmPasswordCommand = new RelayCommand(ShowHideConfirmPassword);
                }
                return _showHideConfirmPasswordCommand;
            }
        }
        private void ShowHideConfirmPassword(object e)
        {
            ShowHideConfirmPasswordPin();
        }
        /// <summary>
        /// Same toggle as the PIN row, but with its own icon and flags, so the two rows are shown
        /// or hidden independently.
        /// </summary>
        private void ShowHideConfirmPasswordPin()
        {
            if (ShowHidePasswordConfirmImageSource == HideimageSource)
            {
                ShowHidePasswordConfirmImageSource = ShowPcodeImageSource;
                IsTextConfirmPasswordVisible = true;
                IsConfirmPasswordVisible = false;
            }
            else
            {
                ShowHidePasswordConfirmImageSource = HideimageSource;
                IsTextConfirmPasswordVisible = false;
                IsConfirmPasswordVisible = true;
            }

        }

        /// <summary>
        /// Checks the network again through CheckInternet; when offline, it returns without setting
        /// a message here. Both strings are rebuilt from the digit fields, so the values are
        /// current even when called from SignUpCommand.
        /// </summary>
        private async Task SignUp()
        {
            var isInternetAvailable = await CheckInternet();
            if (isInternetAvailable)
            {
                ErrorMessage = string.Empty;
                GetPassword();
                GetConfirmPassword();

                if (!CanSignUp())
                    return;

                try
                {
                    // The Email value fills both UserName and Email; Email and ActivationCode come
                    // from the base view model.
                    var request = new UserRegistrationRequest
                    {
                        UserName = Email,
                        Password = Password,
                        Email = Email,
                        ActivationCode = ActivationCode
                    };
                    SetBusyState(true);
                    // ConfigureAwait(true) resumes on the captured UI context, so the property
                    // updates that follow run there.
                    var result = await _userService.UserRegistrationAsync(request).ConfigureAwait(true);
                    // On failure, the service's own message is shown and the form keeps its digits
                    // for another attempt.
                    if (!result.IsSuccess)
                    {
                        ErrorMessage = result.ErrorMessage;
                        SetBusyState(false);
                        return;
                    }
                    SetBusyState(false);
                    // The audit entry is written only after a successful result, with the user
                    // name returned by the service.
                    _auditLogService.AddAuditLog(Services.Enums.Action.UserRegistration, string.Format(ResourceFile.Message_SuccessfullyRegistered, request.Email), Status.Success, result.UserName);
                    IsSubmitBtnEnable = false;
                    IsErrorMessageVisible = false;
                    ToasterMessage = string.Format(ResourceFile.Message_SuccessfullyRegistered, request.Email);
                    // Starts the toaster timer; TimerStopEvent below navigates to the login page
                    // once it stops.
                    SetToasterTimer();
                }
                catch (System.Exception err)
                {
                    // Any exception from building or sending the request is logged and replaced
                    // with a generic message; the finally block clears the busy state on every
                    // path out of the try.
                    _logger.LogError(err, "Error at ConfirmRegistration");
                    ErrorMessage = ResourceFile.Error_AnUnhandledErrorOccured;
                }
                finally
                {
                    SetBusyState(false);
                }
            }

        }

        /// <summary>
        /// Runs the base timer handling before navigating away.
        /// </summary>
        protected override void TimerStopEvent()
        {
            base.TimerStopEvent();
            PageNavigation();
        }
        /// <summary>
        /// Resets both strings and all twelve fields to empty strings rather than null, which keeps
        /// the regex checks from receiving null. Enabled flags and ErrorMessage are not touched
        /// here.
        /// </summary>
        public override void ResetForm()
        {
            Password = string.Empty;
            ConfirmPassword = string.Empty;
            Pass1 = Pass2 = Pass3 = Pass4 = Pass5 = Pass6 = string.Empty;
            Cpass1 = Cpass2 = Cpass3 = Cpass4 = Cpass5 = Cpass6 = string.Empty;
        }

        /// <summary>
        /// Publishes a reload request for the login page with IsVersionPageSkip set to true,
        /// through the shared event aggregator.
        /// </summary>
        private void PageNavigation()
        {
            var args = new PageReloadEventData()
            {
                AppPage = AppPage.Login,
                IsVersionPageSkip = true
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(args);
        }

        /// <summary>
        /// Closes the popup first, then navigates to the login page the same way the timer does.
        /// </summary>
        protected override void PopupCloseClickEvent()
        {
            IsPopupOpen = false;
            PageNavigation();
        }

        /// <summary>
        /// Only sets the message and does not block anything; CanSignUp enforces the match when
        /// signing up.
        /// </summary>
        private void PasswordMismatch()
        {
            ErrorMessage = ResourceFile.Error_PIN_confirmation_does_not_match;
        }
    }
}
