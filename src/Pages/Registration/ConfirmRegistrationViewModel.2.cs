/*
 * Runs the two rows of six one-digit PIN boxes that finish a registration. Each box change calls
 * TextChanged with the box name. TextChanged drops non-digits, enables the next box and moves
 * focus to it, and checks each confirm digit against the PIN digit in the same place.
 * EnableSubmitButton joins the boxes into Password and ConfirmPassword and applies the PIN rules
 * to set IsSubmitBtnEnable. Filling the last confirm box, when the rules pass and a connection
 * exists, or running the sign-up command, calls ConfirmRegistrationAsync, which validates again,
 * sends the request, writes an audit entry and shows a toaster. When the toaster timer stops or
 * the popup closes, a PageReloadEvent for the login page is published.
 */
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Solviren.App.Desktop.ViewModels;
using System.Linq;
using System;
using System.Threading.Tasks;

namespace Solviren.App.Desktop.Pages.Registration
{
    /// <summary>
    /// Class for confirm registration business logic.
    /// </summary>
    public class ConfirmRegistrationViewModel : ViewModelBase
    {
        private readonly IUserService _userService;
        private readonly IAuditLogService _auditLogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger;
        /// <summary>
        /// Accepts a string made only of ASCII digits, and also the empty string. Clearing a box
        /// therefore passes the digit filter in TextChanged, while a typed "a" fails and empties
        /// that box.
        /// </summary>
        private readonly Regex regex = new Regex("^[0-9]*$");
        /// <summary>
        /// Matches any digit followed by the same digit twice more, such as "222" inside "112223".
        /// A repeating pair like "121212" does not match, so IsUniqePin handles that case.
        /// </summary>
        private readonly Regex RegexRepeatNumber = new Regex(@"(\d)\1{2}");
        /// <summary>
        /// Both the joined PIN and the joined confirmation must reach this length before submit is
        /// enabled or the PIN is accepted.
        /// </summary>
        private const int PinLength = 6;
        /// <summary>
        /// Last value seen in the final confirm box. TextChanged compares against it to tell a
        /// deletion from a new digit, so only a new digit can start the automatic registration.
        /// </summary>
        private string previousCpass6 = string.Empty;

        private string _pass1;
        private string _pass2;
        private string _pass3;
        private string _pass4;
        private string _pass5;
        private string _pass6;
        private string _cpass1;
        private string _cpass2;
        private string _cpass3;
        private string _cpass4;
        private string _cpass5;
        private string _cpass6;
        private string _showHidePasswordConfirmImageSource;
        private bool _isConfirmPasswordVisible;
        private bool _isTextConfirmPasswordVisible;
        private ICommand _registrationControlLoaded;
        private string _password;
        private string _confirmPassword;
        private ICommand _leftKeyPressedCommand;
        private ICommand _rightKeyPressedCommand;
        private ICommand _signUpCommand;
        private ICommand _passcodeChanged;
        private ICommand _backSpaceCommand;
        private ICommand _showHidePasswordCommand;
        private ICommand _showHideConfirmPasswordCommand;

        /// <summary>
        /// Always rebuilt by GetPassword from the six Pass boxes. Any value written here directly
        /// is replaced on the next box change.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        /// <summary>
        /// Rebuilt by GetConfirmPassword from the six Cpass boxes in the same order as Password.
        /// </summary>
        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set { SetProperty(ref _confirmPassword, value); }
        }

        /// <summary>
        /// One digit box of the PIN row. Its text is joined with the other five in GetPassword, and
        /// its name string is the command parameter used to route TextChanged and BackSpacePressed.
        /// </summary>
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
        /// One digit box of the confirmation row. TextChanged compares it with Pass1, and
        /// GetConfirmPassword joins it into ConfirmPassword.
        /// </summary>
        public string Cpass1
        {
            get => _cpass1;
            set => SetProperty(ref _cpass1, value);
        }

        public string Cpass2
        {
            get => _cpass2;
            set => SetProperty(ref _cpass2, value);
        }

        public string Cpass3
        {
            get => _cpass3;
            set => SetProperty(ref _cpass3, value);
        }

        public string Cpass4
        {
            get => _cpass4;
            set => SetProperty(ref _cpass4, value);
        }

        public string Cpass5
        {
            get => _cpass5;
            set => SetProperty(ref _cpass5, value);
        }

        public string Cpass6
        {
            get => _cpass6;
            set => SetProperty(ref _cpass6, value);
        }

        /// <summary>
        /// Acts as both the eye icon and the show/hide state of the confirm row.
        /// ShowHideConfirmPassword decides which way to toggle by comparing this value with
        /// HideimageSource.
        /// </summary>
        public string ShowHidePasswordConfirmImageSource
        {
            get { return _showHidePasswordConfirmImageSource; }
            set { SetProperty(ref _showHidePasswordConfirmImageSource, value); }
        }

        /// <summary>
        /// Kept opposite to IsTextConfirmPasswordVisible by every setter in this class, so exactly
        /// one of the masked or plain-text confirm views is shown.
        /// </summary>
        public bool IsConfirmPasswordVisible
        {
            get { return _isConfirmPasswordVisible; }
            set { SetProperty(ref _isConfirmPasswordVisible, value); }
        }

        public bool IsTextConfirmPasswordVisible
        {
            get { return _isTextConfirmPasswordVisible; }
            set { SetProperty(ref _isTextConfirmPasswordVisible, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfirmRegistrationViewModel"/> class.
        /// Needed for design time usage.
        /// </summary>
        public ConfirmRegistrationViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfirmRegistrationViewModel"/> class.
        /// </summary>
        /// <param name="userService">User service.</param>
        /// <param name="auditLogService">Audit log service.</param>
        /// <param name="eventAggregator">Event aggregator object.</param>
        /// <param name="logger">logger.</param>
        public ConfirmRegistrationViewModel(IUserService userService, IAuditLogService auditLogService, IEventAggregator eventAggregator, ILogger<ConfirmRegistrationViewModel> logger)
        {
            _userService = userService;
            _eventAggregator = eventAggregator;
            _logger = logger;
            _auditLogService = auditLogService;
            // The show and hide icon paths set here are the values ShowHidePassword,
            // ShowHideConfirmPassword and RegistrationControlLoaded compare against, so they must
            // stay two different strings.
            ShowPcodeImageSource = "\\Image\\Passcode-show.ico";
            HideimageSource = "\\Image\\Passcode-hide.ico";
            WarningImageSource = "\\Image\\Warning-Icon.png";
            SuccessImageSource = "\\Image\\Vector.png";
            // Both rows start in masked mode, matching the state RegistrationControlLoaded
            // restores.
            IsPasswordVisible = true;
            IsConfirmPasswordVisible = true;
            // Sets every box and both joined strings to empty rather than null. Regex.IsMatch and
            // the Length reads in TextChanged would throw on null. The parameterless constructor
            // skips this step.
            ResetForm();
        }

        /// <summary>
        /// Each command is created on first read and cached, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand LeftKeyPressedCommand
        {
            get
            {
                if (_leftKeyPressedCommand == null)
                {
                    _leftKeyPressedCommand = new RelayCommand(x => LeftKeyPressed());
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
                    _rightKeyPressedCommand = new RelayCommand(x => RightKeyPressed());
                }

                return _rightKeyPressedCommand;
            }
        }

        public ICommand SignUpCommand
        {
            get
            {
                if (_signUpCommand == null)
                {
                    // Runs the same registration path as filling the last confirm box, but without
                    // the previousCpass6 and IsSubmitBtnEnable checks.
                    _signUpCommand = new AsyncRelayCommand(async () => await ConfirmRegistrationAsync());
                }

                return _signUpCommand;
            }
        }

        public ICommand PassCodeChanged
        {
            get
            {
                if (_passcodeChanged == null)
                {
                    // The command parameter is the box name, such as "Cpass3", which is what the
                    // switch in TextChanged matches on.
                    _passcodeChanged = new RelayCommand(async (cmd) => await TextChanged(cmd));
                }

                return _passcodeChanged;
            }
        }

        public ICommand BackSpaceCommand
        {
            get
            {
                if (_backSpaceCommand == null)
                {
                    // The parameter is the name of the box that had focus when Backspace was
                    // pressed, as in TextChanged.
                    _backSpaceCommand = new RelayCommand(x => BackSpacePressed(x));
                }

                return _backSpaceCommand;
            }
        }

        public ICommand ShowHidePasswordCommand
        {
            get
            {
                if (_showHidePasswordCommand == null)
                {
                    _showHidePasswordCommand = new RelayCommand((cmd) => ShowHidePassword());
                }

                return _showHidePasswordCommand;
            }
        }

        public ICommand ShowHideConfirmPasswordCommand
        {
            get
            {
                if (_showHideConfirmPasswordCommand == null)
                {
                    _showHideConfirmPasswordCommand = new RelayCommand((cmd) => ShowHideConfirmPassword());
                }

                return _showHideConfirmPasswordCommand;
            }
        }

        /// <summary>
        /// Method to move the cursor left.
        /// </summary>
        private static void LeftKeyPressed()
        {
            // Moves keyboard focus to the previous element in tab order. Nothing happens when the
            // focused element is not a UIElement, including when nothing has focus.
            if (Keyboard.FocusedElement is UIElement focusedControl)
            {
                focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }

        /// <summary>
        /// Method to move the cursor right.
        /// </summary>
        private static void RightKeyPressed()
        {
            if (Keyboard.FocusedElement is UIElement focusedControl)
            {
                focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void ShowHideConfirmPassword()
        {
            // Any value other than HideimageSource, including null before the control loads, takes
            // the else branch and leaves the row masked.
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

        private void BackSpacePressed(object name)
        {
            // A non-string parameter makes this cast throw InvalidCastException. A null parameter
            // passes the cast, matches no case and changes nothing.
            string data = (string)name;
            bool focusPrev = false;

            switch (data)
            {
                // The first box has no box before it, so Backspace only clears it and focus stays.
                case "Pass1":
                    Pass1 = string.Empty;
                    break;
                case "Pass2":
                    // When the box still holds a digit, Backspace clears only that digit and focus
                    // stays. When it is already empty, the previous box is cleared and focus moves
                    // back. Example: focus in an empty Pass3 clears Pass2 and moves to it, so
                    // repeated presses walk left.
                    if (!string.IsNullOrEmpty(Pass2))
                    {
                        Pass2 = string.Empty;
                        focusPrev = false;
                    }
                    else
                    {
                        focusPrev = true;
                        Pass1 = string.Empty;
                    }

                    break;
                case "Pass3":
                    if (!string.IsNullOrEmpty(Pass3))
                    {
                        Pass3 = string.Empty;
                        focusPrev = false;
                    }
                    else
                    {
                        focusPrev = true;
                        Pass2 = string.Empty;
                    }

                    break;

                case "Pass4":
                    if (!string.IsNullOrEmpty(Pass4))
                    {
                        Pass4 = string.Empty;
                        focusPrev = false;
                    }
                    else
                    {
                        focusPrev = true;
                        Pass3 = string.Empty;
                    }

                    break;

                case "Pass5":
                    if (!string.IsNullOrEmpty(Pass5))
                    {
                        Pass5 = string.Empty;
                        focusPrev = false;
                    }
                    else
                    {
                        focusPrev = true;
                        Pass4 = string.Empty;
                    }

                    break;
                case "Pass6":
                    if (!string.IsNullOrEmpty(Pass6))
                    {
                        Pass6 = string.Empty;
                        focusPrev = false;
                    }
                    else
                    {
                        focusPrev = true;
                        Pass5 = string.Empty;
                    }

                    break;
                // Same rules as the PIN row: the first confirm box is only cleared.
                case "Cpass1":
                    Cpass1 = string.Empty;
                    break;
                case "Cpass2":
                    if (!string.IsNullOrEmpty(Cpass2))
                    {
                        Cpass2 = string.Empty;
                        focusPrev = false;
                    }
                    else
                    {
                        focusPrev = true;
                        Cpass1 = string.Empty;
                    }

                    break;
                case "Cpass3":
                    if (!string.IsNullOrEmpty(Cpass3))
                    {
                        Cpass3 = string.Empty;
                        focusPrev = false;
                    }
                    else
                    {
                        focusPrev = true;
                        Cpass2 = string.Empty;
                    }

                    break;
                case "Cpass4":
                    if (!string.IsNullOrEmpty(Cpass4))
                    {
                        Cpass4 = string.Empty;
                        focusPrev = false;
                    }
                    else
                    {
                        focusPrev = true;
                        Cpass3 = string.Empty;
                    }

                    break;
                case "Cpass5":
                    if (!string.IsNullOrEmpty(Cpass5))
                    {
                        Cpass5 = string.Empty;
                        focusPrev = false;
                    }
                    else
                    {
                        focusPrev = true;
                        Cpass4 = string.Empty;
                    }

                    break;
                case "Cpass6":
                    if (!string.IsNullOrEmpty(Cpass6))
                    {
                        Cpass6 = string.Empty;
                        focusPrev = false;
                    }
                    else
                    {
                        focusPrev = true;
                        Cpass5 = string.Empty;
                    }

                    break;
            }

            // Focus moves only after the previous box was cleared, so it lands on the box that was
            // just emptied.
            if (focusPrev)
            {
                if (Keyboard.FocusedElement is UIElement focusedControl)
                {
                    focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
            }
        }

        private async Task TextChanged(object name)
        {
            // Runs first, before the switch, so the joined strings and the submit state already
            // include this change when the Cpass6 case reads IsSubmitBtnEnable. It also clears
            // ErrorMessage through GetPassword, so the mismatch checks below must set their
            // message afterwards.
            EnableSubmitButton();
            string data = (string)name;
            bool canMove = false;
            switch (data)
            {
                case "Pass1":
                    // A filled box enables and focuses the next one. A cleared box disables the
                    // next box only when that box is also empty, so digits already typed further
                    // right stay editable. Example: clear Pass1 while Pass2 holds "5", and
                    // IsEnabledPass2 stays as it was and focus stays.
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

                    // A non-digit empties the box and returns before the focus move, so the cursor
                    // stays on the box that has to be typed again.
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

                    if (!regex.IsMatch(Pass5))
                    {
                        Pass5 = string.Empty;
                        return;
                    }

                    break;
                // The last PIN box has no next box, so it only filters digits and never moves
                // focus.
                case "Pass6":
                    if (!regex.IsMatch(Pass6))
                    {
                        Pass6 = string.Empty;
                        return;
                    }

                    break;
                case "Cpass1":
                    if (!string.IsNullOrEmpty(Cpass1))
                    {
                        canMove = true;
                        IsEnabledCPass2 = true;
                    }
                    else if (string.IsNullOrEmpty(Cpass2))
                    {
                        IsEnabledCPass2 = false;
                        canMove = false;
                    }

                    if (!regex.IsMatch(Cpass1))
                    {
                        Cpass1 = string.Empty;
                        return;
                    }

                    // Compares position by position as the user types, so the mismatch message
                    // appears at the first wrong digit rather than only at submit.
                    if (!string.Equals(Pass1, Cpass1))
                    {
                        IsPasswordIncorrect();
                    }

                    break;
                case "Cpass2":
                    if (!string.IsNullOrEmpty(Cpass2))
                    {
                        canMove = true;
                        IsEnabledCPass3 = true;
                    }
                    else if (string.IsNullOrEmpty(Cpass3))
                    {
                        IsEnabledCPass3 = false;
                        canMove = false;
                    }

                    if (!regex.IsMatch(Cpass2))
                    {
                        Cpass2 = string.Empty;
                        return;
                    }

                    if (!string.Equals(Pass2, Cpass2))
                    {
                        IsPasswordIncorrect();
                    }

                    break;
                case "Cpass3":
                    if (!string.IsNullOrEmpty(Cpass3))
                    {
                        canMove = true;
                        IsEnabledCPass4 = true;
                    }
                    else if (string.IsNullOrEmpty(Cpass4))
                    {
                        IsEnabledCPass4 = false;
                        canMove = false;
                    }

                    if (!regex.IsMatch(Cpass3))
                    {
                        Cpass3 = string.Empty;
                        return;
                    }

                    if (!string.Equals(Pass3, Cpass3))
                    {
                        IsPasswordIncorrect();
                    }

                    break;
                case "Cpass4":
                    if (!string.IsNullOrEmpty(Cpass4))
                    {
                        canMove = true;
                        IsEnabledCPass5 = true;
                    }
                    else if (string.IsNullOrEmpty(Cpass5))
                    {
                        IsEnabledCPass5 = false;
                        canMove = false;
                    }

                    if (!regex.IsMatch(Cpass4))
                    {
                        Cpass4 = string.Empty;
                        return;
                    }

                    if (!string.Equals(Pass4, Cpass4))
                    {
                        IsPasswordIncorrect();
                    }

                    break;
                case "Cpass5":
                    if (!string.IsNullOrEmpty(Cpass5))
                    {
                        canMove = true;
                        IsEnabledCPass6 = true;
                    }
                    else if (string.IsNullOrEmpty(Cpass6))
                    {
                        IsEnabledCPass6 = false;
                        canMove = false;
                    }

                    if (!regex.IsMatch(Cpass5))
                    {
                        Cpass5 = string.Empty;
                        return;
                    }

                    if (!string.Equals(Pass5, Cpass5))
                    {
                        IsPasswordIncorrect();
                    }

                    break;
                case "Cpass6":
                    if (!regex.IsMatch(Cpass6))
                    {
                        Cpass6 = string.Empty;
                        return;
                    }

                    if (!string.Equals(Pass6, Cpass6))
                    {
                        IsPasswordIncorrect();
                    }

                    // Runs when the last confirm box changed but got shorter than before, e.g.
                    // from "4" to "", or when the PIN rules keep submit disabled. It records the
                    // new value and stops, so deleting the final digit or a PIN the rules reject
                    // never starts a registration.
                    if (Cpass6.Length < previousCpass6.Length || !IsSubmitBtnEnable)
                    {
                        previousCpass6 = Cpass6;
                        return;
                    }

                    // Reached when the last confirm box grew or changed at the same length and
                    // submit is enabled. Example: previousCpass6 is "" and the user types "7"; 1
                    // is not less than 0, so the flow continues here. Submit stays off through the
                    // attempt.
                    SetBusyState(true);
                    IsSubmitBtnEnable = false;
                    // previousCpass6 is updated after this await, not before it.
                    var isInternetAvailability = await _networkMonitor.IsInternetAvailable();
                    previousCpass6 = Cpass6;

                    if (isInternetAvailability)
                    {
                        // ConfirmRegistrationAsync runs its own CheckInternet first, so
                        // connectivity is tested twice on this path.
                        await ConfirmRegistrationAsync();
                    }
                    else
                    {
                        // When offline, the submit state is recomputed from the current boxes, so
                        // the user can press sign-up once connected.
                        EnableSubmitButton();
                    }

                    // Clears the busy state set above. ConfirmRegistrationAsync also clears it in
                    // its finally block.
                    SetBusyState(false);
                    break;
            }

            // canMove is set only by the cases for the first five boxes of each row, and the early
            // returns skip this block.
            if (canMove)
            {
                if (Keyboard.FocusedElement is UIElement focusedControl)
                {
                    focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        private void IsPasswordIncorrect()
        {
            // Only sets the message. It does not change IsSubmitBtnEnable, which depends on the
            // PIN rules and lengths, not on the two rows matching.
            ErrorMessage = ResourceFile.Error_PIN_confirmation_does_not_match;
        }

        /// <summary>
        /// Command for RegistrationControl Loaded.
        /// </summary>
        public ICommand RegistrationControlLoaded
        {
            get
            {
                // Puts both rows back into masked mode with the hide icon each time the control
                // loads, whatever state was shown before.
                return _registrationControlLoaded ?? (_registrationControlLoaded = new AsyncRelayCommand(async () =>
                {
                    ShowHidePasswordConfirmImageSource = HideimageSource;
                    ShowHidePasswordImageSource = HideimageSource;
                    IsTextPasswordVisible = false;
                    IsPasswordVisible = true;
                    IsTextConfirmPasswordVisible = false;
                    IsConfirmPasswordVisible = true;
                }));
            }
        }

        private void ShowHidePassword()
        {
            // Same toggle as ShowHideConfirmPassword, but for the PIN row, using
            // ShowHidePasswordImageSource as its state.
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
        /// Method to enable Login button.
        /// </summary>
        private void EnableSubmitButton()
        {
            // Both strings are rebuilt before the rules run, so the rules always see the current
            // boxes.
            GetPassword();
            GetConfirmPassword();
            // The && chain stops at the first failing rule, so only the rules before it run and
            // set their ErrorMessage. Example: "111234" fails IsCommonPin and stops there, leaving
            // the message set by GetPassword. "135135" passes every rule and needs a six-character
            // confirmation to enable submit.
            IsSubmitBtnEnable = !IsCommonPin(Password) && !HasConsecutiveDigits(Password) && IsUniqePin(Password) && Password.Trim().Length == PinLength && ConfirmPassword.Trim().Length == PinLength;
        }

        /// <summary>
        /// Method to Get type password.
        /// </summary>
        public void GetPassword()
        {
            // ErrorMessage is cleared on every rebuild, so any earlier message lasts only until
            // the next box change.
            ErrorMessage = "";
            Password = $"{Pass1}{Pass2}{Pass3}{Pass4}{Pass5}{Pass6}";

            // An empty PIN gets no rule message, so a fully cleared row shows nothing.
            if (Password.Length > 0)
            {
                if (IsCommonPin(Password))
                {
                    ErrorMessage = ResourceFile.Message_PinEntry_NotValid;
                }
            }
        }

        /// <summary>
        /// Rule For Password has three digit repetition.
        /// </summary>
        /// <param name="pin">Password.</param>
        /// <returns> bool.</returns>
        private bool IsCommonPin(string pin)
        {
            // True for "112223" because of "222". False for "121212".
            return RegexRepeatNumber.IsMatch(pin);
        }

        /// <summary>
        /// Does this string use enough unique characters for this type?.
        /// </summary>
        /// <param name="pin">Pin.</param>
        /// <returns>bool.</returns>
        private bool IsUniqePin(string pin)
        {
            // Any PIN shorter or longer than PinLength returns false with no message, so submit
            // stays off until the joined PIN is six characters.
            if (Password.Length == PinLength)
            {
                int patternMatchingNumber = 3;
                // Counts distinct characters. "121212" has 2, so it fails with a message. "131517"
                // has 4, so it passes.
                if (pin.ToString().ToCharArray().Distinct().Count() < patternMatchingNumber)
                {
                    ErrorMessage = ResourceFile.Message_PinEntry_NotValid;
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Rule For Password Does It consist of any repetition.
        /// </summary>
        /// <param name="pin">Password.</param>
        /// <returns>bool.</returns>
        private bool HasConsecutiveDigits(string pin)
        {
            // Looks for three ascending characters in a row. Example: "901234" reaches index 3
            // with '2' - '1' = 1 and '1' - '0' = 1, so it returns true. Descending runs such as
            // "321" give differences of -1 and are not caught.
            bool ConsecutiveDigits = pin.Select((digit, index) =>
            {
                // If index is less than 2, return false (not enough characters to check for consecutive digits).
                if (index < 2)
                {
                    return false;
                }

                // Character subtraction gives the code-point difference, which for ASCII digits
                // equals their numeric difference.
                return (digit - pin[index - 1]) == 1 && (pin[index - 1] - pin[index - 2]) == 1;
            }).Any(consecutive => consecutive);

            if (ConsecutiveDigits)
            {
                ErrorMessage = ResourceFile.Message_PinEntry_NotValid;
            }

            return ConsecutiveDigits;
        }

        /// <summary>
        /// Method to Get Confirm password.
        /// </summary>
        public void GetConfirmPassword()
        {
            // Joins the boxes in the same order as GetPassword so the two strings can be compared
            // as wholes.
            ConfirmPassword = $"{Cpass1}{Cpass2}{Cpass3}{Cpass4}{Cpass5}{Cpass6}";
        }

        /// <summary>
        /// Method to validate password and confirm password.
        /// </summary>
        /// <returns>bool.</returns>
        private bool ValidateInput()
        {
            // Checks run in order and stop at the first failure, each with its own message: empty,
            // then mismatch, then letters or too short.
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

            // Length is compared against the PIN only. Because Password equals ConfirmPassword by
            // this point, the same limit holds for both.
            if (Password.Any(c => char.IsLetter(c)) || Password.Length < PinLength)
            {
                ErrorMessage = ResourceFile.Error_PasswordShouldDigits;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Method to confirm password and regisyer user.
        /// </summary>
        private async Task ConfirmRegistrationAsync()
        {
            // Without a connection the method returns quietly, leaving the boxes and error message
            // unchanged.
            bool connectionStatus = await CheckInternet();
            if (!connectionStatus)
            {
                return;
            }

            ErrorMessage = string.Empty;

            // Rebuilt again because this method can be reached from the sign-up command without a
            // box change first.
            GetPassword();
            GetConfirmPassword();

            if (!ValidateInput())
            {
                return;
            }

            try
            {
                // The email is used as both the user name and the email, together with
                // ActivationCode.
                var userRegistrationRequest = new UserRegistrationRequest()
                {
                    UserName = Email,
                    Password = Password,
                    Email = Email,
                    ActivationCode = ActivationCode,
                };

                SetBusyState(true);
                var response = await _userService.UserRegistrationAsync(userRegistrationRequest).ConfigureAwait(true);

                // On a failed response the service's own message is shown and submit is left as
                // the caller set it.
                if (!response.IsSuccess)
                {
                    ErrorMessage = response.ErrorMessage;
                    SetBusyState(false);
                    return;
                }

                SetBusyState(false);

                // The audit entry is written only on success, using the user name returned by the
                // service.
                SaveAuditLog(ResourceFile.Message_SuccessfullyRegistered, Status.Success, response.UserName);

                IsSubmitBtnEnable = false;
                IsErrorMessageVisible = false;
                // The array holds one formatted string, so the join returns that string unchanged.
                string[] toasterMessage = { string.Format(ResourceFile.Message_SuccessfullyRegistered, userRegistrationRequest.Email) };
                ToasterMessage = string.Join(" ", toasterMessage);
                // When this timer stops, TimerStopEvent publishes the redirect to login, so
                // success ends on the login page.
                SetToasterTimer();
            }
            catch (Exception ex)
            {
                // Errors are logged and the generic error is shown; finally clears the busy state.
                _logger.LogError(ex, "Error at ConfirmRegistration");
                ErrorMessage = ResourceFile.Error_AnUnhandledErrorOccured;
            }
            finally
            {
                // Runs after both success and error, so the busy indicator is always cleared, even
                // after the early return for a failed response.
                SetBusyState(false);
            }
        }

        /// <summary>
        /// Method to deactivate toaster timer event.
        /// </summary>
        protected override void TimerStopEvent()
        {
            // Runs the base stop handling first, then leaves the page.
            base.TimerStopEvent();
            RaisePageRedirectEvent();
        }

        /// <summary>
        /// Method to reset password.
        /// </summary>
        public override void ResetForm()
        {
            // Clears only the boxes and joined strings. Error text, submit state and visibility
            // flags keep their values.
            Password = string.Empty;
            ConfirmPassword = string.Empty;
            Pass1 = Pass2 = Pass3 = Pass4 = Pass5 = Pass6 = string.Empty;
            Cpass1 = Cpass2 = Cpass3 = Cpass4 = Cpass5 = Cpass6 = string.Empty;
        }

        private void SaveAuditLog(string info, Status status, string createdBy)
        {
            // The enum members are stored by name, so Action and Status are the enum identifiers
            // as text.
            var auditlogDto = new AuditLogDto
            {
                Action = Services.Enums.Action.UserRegistration.ToString(),
                CreatedBy = createdBy,
                Info = info,
                Status = status.ToString(),
            };
            _auditLogService.AddAuditLog(auditlogDto);
        }

        /// <summary>
        /// Raise Event To Redirect To Login Page.
        /// </summary>
        private void RaisePageRedirectEvent()
        {
            // IsVersionPageSkip is set to true so the login page is requested directly.
            var pageReloadEventData = new PageReloadEventData
            {
                AppPage = AppPage.Login,
                IsVersionPageSkip = true,
            };
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(pageReloadEventData);
        }

        /// <summary>
        /// Method to Redirect to login page on popup close event.
        /// </summary>
        protected override void PopupCloseClickEvent()
        {
            // Closing the popup leads to the same redirect to login as the toaster timer ending.
            IsPopupOpen = false;
            RaisePageRedirectEvent();
        }
    }
}
