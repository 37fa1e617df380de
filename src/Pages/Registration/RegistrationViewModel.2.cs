/*
 * Drives a registration form where the user enters an email and a six-digit invitation code split
 * across six one-character boxes, Pass1 to Pass6. Text, backspace and arrow-key commands from the
 * view fill the boxes, clear them and move focus between them. Each change rebuilds the joined
 * ActivationCode and works out whether submit is enabled. Filling the last box, or NextCommand,
 * validates the input, checks the network and asks the user service whether the email and code are
 * known to the portal. It then publishes a PageReloadEvent to open either the overwrite page or
 * the next registration step. On load, the boxes are reset and the running product version is
 * compared with the minimum and latest versions from the validation service.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.ViewModels;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using System.Linq;

namespace Solviren.App.Desktop.Pages.Registration;

/// <summary>
/// ErrorMessage, ActivationCode, the IsEnabledPassN flags, the version-stack flags and the busy
/// state are inherited from ViewModelBase; this class writes them and reads them.
/// </summary>
public class RegistrationViewModel : ViewModelBase
{
    #region Private Variables

    private readonly IUserService _userService;
    private readonly IUserRepository _userRepository;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILogger _logger;
    private readonly IValidationService _validationService;

    /// <summary>
    /// Portal result code that skips the overwrite page and goes on to the normal next step, even
    /// when the returned org code matches a local user with this email.
    /// </summary>
    private const int DeviceDeletedUserErrorCode = 40;
    /// <summary>
    /// Matches a local part of allowed characters, then an @, then domain labels of up to 63
    /// letters, digits or inner hyphens, with at least one dot-separated label after the first.
    /// </summary>
    private const string RegexEmail = @"^[a-zA-Z0-9.!#$%&'*+\/=?^_`{|}~-]+@[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?(?:\.[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?)+$";

    /// <summary>
    /// Last value of Pass6 that went through the submit path; a shorter new value counts as a
    /// deletion and is not submitted.
    /// </summary>
    private string previousPass6 = string.Empty;
    /// <summary>
    /// Set only by NetworkCheck and read by the auto-submit in Textchanged.
    /// </summary>
    private bool isInternet;
    private string? _email;
    private string? _pass1;
    private string? _pass2;
    private string? _pass3;
    private string? _pass4;
    private string? _pass5;
    private string? _pass6;
    private ICommand? _nextCommand;
    private bool _checkboxIsChecked;
    private ICommand? _textChanged;
    private ICommand? _gotFocusCommand;
    private ICommand? _backSpaceCommand;
    private ICommand? _leftKeyPressedCommand;
    private ICommand? _rightKeyPressedCommand;
    private ICommand? _checkBoxCheckedCommand;
    private ICommand? _checkBoxUnCheckedCommand;
    private ICommand? _privacyPolicyClickedCommand;
    private ICommand? _termsAndConditionClickedCommand;
    private ICommand? _registerControlLoaded;
    private ICommand? _remindmeLaterCommand;
    /// <summary>
    /// Also matches the empty string, so a cleared box passes this check and is not cleared again.
    /// </summary>
    private readonly System.Text.RegularExpressions.Regex regexNumeric = new("^[0-9]*$");


    #endregion Private Variables

    #region ViewModel Constructor

    /// <summary>
    /// Leaves every service field unset, so commands that reach the services need the other
    /// constructor.
    /// </summary>
    public RegistrationViewModel()
    {

    }
    public RegistrationViewModel(IUserService userService, IEventAggregator eventAggregator, IValidationService validationService, IUserRepository userRepository, ILogger<RegistrationViewModel> logger)
    {
        _userService = userService;
        _userRepository = userRepository;
        _eventAggregator = eventAggregator;
        _logger = logger;
        _validationService = validationService;

        // Relative image paths for the page icons and the two version-warning stacks.
        ImageSource = @"\Image\Registration-Icon.png";
        ActiveImageSource = @"\Image\active_registration.png";
        WarningImageSource = @"\Image\Warning-Icon.png";
        SuccessImageSource = @"\Image\Vector.png";
        MinVersionImageSource = @"\Image\MinVersion.png";
        LatestVersionImageSource = @"\Image\LatestVersion.png";

        SetBusyState(false);
        // Network monitor used by NetworkCheck before an auto-submit.
        _networkMonitor = new NetworkMonitorService();

        Name = ResourceFile.Menu_UserRegistration;
    }

    #endregion ViewModel Constructor

    #region Public Methods

    /// <summary>
    /// Gets or sets the email.
    /// </summary>
    /// <value>
    /// The email.
    /// </value>
    public string? Email
    {
        get => _email;
        set
        {
            // Stored lowercased, and the submit state is worked out again on each edit so the
            // button follows the email as it is typed.
            SetProperty(ref _email, value.ToLower(), "Email");
            EnableSubmitButton();
        }
    }

    /// <summary>
    /// Gets or sets the pass1.
    /// </summary>
    /// <value>
    /// The pass1.
    /// </value>
    public string? Pass1
    {
        get => _pass1;
        // Each Pass box holds one digit of the code; the setters only store and notify, while
        // joining, validation and focus moves happen in Textchanged, BackSpacePressed and
        // EnableSubmitButton.
        set => SetProperty(ref _pass1, value, "Pass1");
    }

    /// <summary>
    /// Gets or sets the pass2.
    /// </summary>
    /// <value>
    /// The pass2.
    /// </value>
    public string? Pass2
    {
        get => _pass2;
        set => SetProperty(ref _pass2, value, "Pass2");
    }

    /// <summary>
    /// Gets or sets the pass3.
    /// </summary>
    /// <value>
    /// The pass3.
    /// </value>
    public string? Pass3
    {
        get => _pass3;
        set => SetProperty(ref _pass3, value, "Pass3");
    }

    /// <summary>
    /// Gets or sets the pass4.
    /// </summary>
    /// <value>
    /// The pass4.
    /// </value>
    public string? Pass4
    {
        get => _pass4;
        set => SetProperty(ref _pass4, value, "Pass4");
    }

    /// <summary>
    /// Gets or sets the pass5.
    /// </summary>
    /// <value>
    /// The pass5.
    /// </value>
    public string? Pass5
    {
        get => _pass5;
        set => SetProperty(ref _pass5, value, "Pass5");
    }

    /// <summary>
    /// Gets or sets the pass6.
    /// </summary>
    /// <value>
    /// The pass6.
    /// </value>
    public string? Pass6
    {
        get => _pass6;
        set => SetProperty(ref _pass6, value, "Pass6");
    }

    /// <summary>
    /// Gets or sets a value indicating whether [checkbox is checked].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [checkbox is checked]; otherwise, <c>false</c>.
    /// </value>
    public bool CheckboxIsChecked
    {
        get => _checkboxIsChecked;
        set => SetProperty(ref _checkboxIsChecked, value, "CheckboxIsChecked");
    }

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand NextCommand => _nextCommand ??= new AsyncRelayCommand(async () => await NextCommandAsync());

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand TextChanged => _textChanged ??= new RelayCommand(cmd => Textchanged(cmd));

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand GotFocusCommand => _gotFocusCommand ??= new RelayCommand(cmd => GotFocusHandler());

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand BackSpaceCommand => _backSpaceCommand ??= new RelayCommand(x => BackSpacePressed(x));

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand LeftKeyPressedCommand => _leftKeyPressedCommand ??= new RelayCommand(x => LeftKeyPressed());

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand RightKeyPressedCommand => _rightKeyPressedCommand ??= new RelayCommand(x => RightKeyPressed());

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand CheckBoxCheckedCommand => _checkBoxCheckedCommand ??= new RelayCommand(cmd => CheckBoxChecked());

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand CheckBoxUnCheckedCommand => _checkBoxUnCheckedCommand ??= new RelayCommand(cmd => CheckBoxUnChecked());

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand PrivacyPolicyClickedCommand => _privacyPolicyClickedCommand ??= new RelayCommand(cmd => PrivacyPolicyClicked());

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand TermsAndConditionClickedCommand => _termsAndConditionClickedCommand ??= new RelayCommand(cmd => TermsAndConditionClicked());

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand RegisterControlLoaded => _registerControlLoaded ??= new AsyncRelayCommand(async () =>
    {
        // Busy is cleared in the finally block, so an early return when offline or a failing step
        // still unblocks the view.
        SetBusyState(true);
        try
        {
            // Terms acceptance is dropped each time the control loads, and this also works out the
            // submit state again.
            CheckBoxUnChecked();

            if (!await CheckInternet())
            {
                return;
            }

            ErrorMessage = string.Empty;
            // Only the first box is editable at the start; Textchanged unlocks each next box as
            // the previous one is filled.
            IsEnabledPass1 = true;
            IsEnabledPass2 = false;
            IsEnabledPass3 = false;
            IsEnabledPass4 = false;
            IsEnabledPass5 = false;
            IsEnabledPass6 = false;
            // A false result shows one of the version stacks, as set by CompareVersionAsync.
            IsUpdatedVersion = await CompareVersionAsync();
        }
        finally
        {
            SetBusyState(false);
        }
    });

    /// <summary>
    /// Gots the focus handler.
    /// </summary>
    private void GotFocusHandler()
    {
        // Runs on GotFocusCommand and shows the email error until the trimmed email matches
        // RegexEmail; otherwise it clears any error.
        if (string.IsNullOrEmpty(Email) || string.IsNullOrWhiteSpace(Email) || !ValidateEmail(Email.Trim()))
        {
            ErrorMessage = ResourceFile.Error_PleaseEnterValidEmail;
        }
        else
        {
            ErrorMessage = string.Empty;
        }
    }

    /// <summary>
    /// Checks the box checked.
    /// </summary>
    private void CheckBoxChecked()
    {
        // Both checkbox handlers set the flag explicitly and then recheck submit, so the button
        // can enable only when the terms are accepted.
        CheckboxIsChecked = true;
        EnableSubmitButton();
    }

    /// <summary>
    /// Checks the box un checked.
    /// </summary>
    private void CheckBoxUnChecked()
    {
        CheckboxIsChecked = false;
        EnableSubmitButton();
    }

    /// <summary>
    /// Privacies the policy clicked.
    /// </summary>
    private static void PrivacyPolicyClicked()
    {
        // UseShellExecute lets the shell open the resource URL with its default handler.
        Process.Start(new ProcessStartInfo
        {
            FileName = ResourceFile.Url_PrivacyPolicy,
            UseShellExecute = true
        });
    }

    /// <summary>
    /// Terms the and condition clicked.
    /// </summary>
    private static void TermsAndConditionClicked()
    {
        Process.Start(new ProcessStartInfo
        {
            FileName = ResourceFile.Url_TermsCondition,
            UseShellExecute = true
        });
    }

    /// <summary>
    /// Lefts the key pressed.
    /// </summary>
    private static void LeftKeyPressed()
    {
        // Moves keyboard focus to the previous element in tab order, but only when some element
        // has focus.
        if (Keyboard.FocusedElement is UIElement keyboardFocus)
        {
            keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
        }
    }

    /// <summary>
    /// Rights the key pressed.
    /// </summary>
    private static void RightKeyPressed()
    {
        if (Keyboard.FocusedElement is UIElement keyboardFocus)
        {
            keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand RemindmeLaterCommand => _remindmeLaterCommand ??= new RelayCommand(x => RemindmeLaterAsync());

    /// <summary>
    /// Remindmes the later click.
    /// </summary>
    public void RemindmeLaterAsync()
    {
        // Hides the prompt by marking the version as current; the stack visibility flags keep
        // their values.
        IsUpdatedVersion = true;
    }

    /// <summary>
    /// Compares the version asynchronous.
    /// </summary>
    /// <returns></returns>
    public async Task<bool> CompareVersionAsync()
    {
        try
        {
            // Product version of the running assembly; when it is null no comparison is made and
            // true is returned.
            string? appVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

            if (appVersion != null)
            {
                var versionResponse = await _validationService.HandleAppVersionAsync();
                LatestVersion = versionResponse.Version.Latest;
                MinVersion = versionResponse.Version.Min;
                // Both comparisons are on the version strings parsed as versions, so "2.10" is
                // above "2.9". If the app is at or above min and below latest, the latest-version
                // stack shows and false is returned. If it is below min, the min-version stack
                // shows and false is returned. Anything else, including equal to latest, returns
                // true. Example: min "2.0", latest "2.3", app "2.1" shows the latest-version stack.
                int minVersion_CurVersion = System.Version.Parse(versionResponse.Version.Min).CompareTo(System.Version.Parse(appVersion));
                int curVersion_LatestVersion = System.Version.Parse(appVersion).CompareTo(System.Version.Parse(versionResponse.Version.Latest));
                if ((minVersion_CurVersion < 0 && curVersion_LatestVersion < 0) || (minVersion_CurVersion == 0 && curVersion_LatestVersion < 0))
                {
                    IsLatestVersionStackVisible = true;
                    IsMinVersionStackVisible = false;
                    return false;
                }
                else if (minVersion_CurVersion > 0)
                {
                    IsLatestVersionStackVisible = false;
                    IsMinVersionStackVisible = true;
                    return false;
                }
            }
        }
        catch (Exception ex)
        {
            // A failed service call or a version string that cannot be parsed ends here; the
            // message is shown and the method still returns true.
            ErrorMessage = ex.Message;
        }
        // Reached when no version stack applies, when the app version is null, or after a caught
        // exception.
        return true;
    }

    /// <summary>
    /// Backs the space pressed.
    /// </summary>
    /// <param name="name">The name.</param>
    private void BackSpacePressed(object name)
    {
        // name is the box that got the backspace, for example "Pass3"; a name that matches no case
        // does nothing.
        string? stringContent = (string)name;
        bool move = false;
        switch (stringContent)
        {
            case "Pass1":
                // The first box has no box before it, so it is only cleared.
                Pass1 = string.Empty;
                ErrorMessage = string.Empty;
                break;
            case "Pass2":
                // Backspace in a filled box clears it and keeps focus there; in an empty box it
                // clears the box before it and, further down, moves focus back. Example: with
                // Pass3 empty and Pass2 "7", Pass2 becomes empty and focus moves to the previous
                // element.
                if (!string.IsNullOrEmpty(Pass2))
                {
                    Pass2 = string.Empty;
                    move = false;
                }
                else
                {
                    move = true;
                    Pass1 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
            case "Pass3":
                if (!string.IsNullOrEmpty(Pass3))
                {
                    Pass3 = string.Empty;
                    move = false;
                }
                else
                {
                    move = true;
                    Pass2 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
            case "Pass4":
                if (!string.IsNullOrEmpty(Pass4))
                {
                    Pass4 = string.Empty;
                    move = false;
                }
                else
                {
                    move = true;
                    Pass3 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
            case "Pass5":
                if (!string.IsNullOrEmpty(Pass5))
                {
                    Pass5 = string.Empty;
                    move = false;
                }
                else
                {
                    move = true;
                    Pass4 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
            case "Pass6":
                if (!string.IsNullOrEmpty(Pass6))
                {
                    Pass6 = string.Empty;
                    move = false;
                }
                else
                {
                    move = true;
                    Pass5 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
        }
        // Focus steps back once in tab order from the focused element, so the boxes must sit next
        // to each other in that order.
        if (move)
        {
            if (Keyboard.FocusedElement is UIElement keyboardFocus)
            {
                keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }
    }

    /// <summary>
    /// Handles the partial paste.
    /// </summary>
    /// <returns></returns>
    private bool HandlePartialPaste()
    {
        // A paste of 2 to 5 characters into the first box keeps only its first character and stops
        // further handling. Example: "1234" leaves Pass1 as "1".
        if (!string.IsNullOrEmpty(Pass1) && Pass1.Length > 1 && Pass1.Length < 6)
        {
            Pass1 = Pass1[0].ToString();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Handles the full code paste.
    /// </summary>
    /// <returns></returns>
    private bool HandleFullCodePaste()
    {
        // A paste whose trimmed length is exactly 6 is spread one character per box, so "123456"
        // gives Pass1 "1" through Pass6 "6", and then focus moves on. Longer pastes match neither
        // paste case.
        if (!string.IsNullOrEmpty(Pass1) && Pass1.Trim().Length == 6)
        {
            char[] activationcodesarray = Pass1.Trim().ToCharArray();
            Pass1 = activationcodesarray[0].ToString();
            Pass2 = activationcodesarray[1].ToString();
            Pass3 = activationcodesarray[2].ToString();
            Pass4 = activationcodesarray[3].ToString();
            Pass5 = activationcodesarray[4].ToString();
            Pass6 = activationcodesarray[5].ToString();
            MoveToNextControl(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Textchanged the specified field.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    private async Task Textchanged(object name)
    {
        // Worked out first so the button reflects this edit even when a later step returns early.
        EnableSubmitButton();
        string? stringContent = (string)name;
        var canMove = false;

        // Handle partial and full-code paste actions
        if (HandlePartialPaste())
        {
            return;
        }

        // Both paste checks read only Pass1, whichever box raised the event; the partial check
        // uses the untrimmed length of 2 to 5 and so never overlaps the trimmed length of 6 used
        // here.
        if (HandleFullCodePaste())
        {
            return;
        }

        // Each case from Pass1 to Pass5 unlocks the next box when the current one has a value and
        // lets focus move on; when the current box is emptied, the next box is locked only if it
        // is also empty, so a filled later box stays editable.
        switch (stringContent)
        {
            case "Pass1":
                if (!string.IsNullOrEmpty(Pass1))
                {
                    canMove = true;
                    IsEnabledPass2 = true;
                }
                else
                {
                    if (string.IsNullOrEmpty(Pass2))
                    {
                        IsEnabledPass2 = false;
                        canMove = false;
                    }
                }
                // A non-digit is cleared and the method returns before any focus move, so the user
                // retypes in the same box.
                if (!regexNumeric.IsMatch(Pass1))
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
                else
                {
                    if (string.IsNullOrEmpty(Pass3))
                    {
                        IsEnabledPass3 = false;
                        canMove = false;
                    }
                }
                if (!regexNumeric.IsMatch(Pass2))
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
                else
                {
                    if (string.IsNullOrEmpty(Pass4))
                    {
                        IsEnabledPass4 = false;
                        canMove = false;
                    }
                }
                if (!regexNumeric.IsMatch(Pass3))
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
                else
                {
                    if (string.IsNullOrEmpty(Pass5))
                    {
                        IsEnabledPass5 = false;
                        canMove = false;
                    }
                }
                if (!(regexNumeric.IsMatch(Pass4)))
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
                else
                {
                    if (string.IsNullOrEmpty(Pass6))
                    {
                        IsEnabledPass6 = false;
                        canMove = false;
                    }
                }
                if (!regexNumeric.IsMatch(Pass5))
                {
                    Pass5 = string.Empty;
                    return;
                }
                break;

            case "Pass6":
                if (!ValidateEmail(Email))
                {
                    canMove = false;
                }

                if (!regexNumeric.IsMatch(Pass6))
                {
                    Pass6 = string.Empty;
                    return;
                }

                // A value shorter than last time counts as a deletion; it is recorded and nothing
                // is submitted.
                if (Pass6.Length < previousPass6.Length)
                {
                    previousPass6 = Pass6;
                    return;
                }

                // The button stays disabled and busy is shown while the network check and any
                // submit run; EnableSubmitButton restores the button afterwards.
                IsSubmitBtnEnable = false;
                SetBusyState(true);

                await NetworkCheck();
                // Stored after the network check so the next shorter value is compared with this
                // digit.
                previousPass6 = Pass6;

                // Auto-submits only with terms accepted and a connection; either way the button
                // state is then recomputed for a manual submit.
                if (CheckboxIsChecked && isInternet)
                {
                    // Submits the code just completed; NextCommandAsync may reset the form or
                    // leave an error before the button state is worked out again.
                    await NextCommandAsync();
                    EnableSubmitButton();
                }
                else
                {
                    EnableSubmitButton();
                }
                SetBusyState(false);
                break;
        }

        // Pass6 and names that match no case never set canMove, so focus moves on only after boxes
        // 1 to 5 are filled.
        MoveToNextControl(canMove);
    }

    /// <summary>
    /// Enables the submit button.
    /// </summary>
    private void EnableSubmitButton()
    {
        // ActivationCode is rebuilt first so the length check sees the current boxes.
        SetActivationCode();
        // Example: six filled boxes, a valid email and checked terms give true; one empty box
        // makes the code 5 characters long and gives false.
        IsSubmitBtnEnable = ActivationCode.Trim().Length == 6 && !string.IsNullOrEmpty(Email) && ValidateEmail(Email.Trim()) && CheckboxIsChecked;
    }

    /// <summary>
    /// Sets the activation code.
    /// </summary>
    public void SetActivationCode()
    {
        // string.Join treats null entries as empty, so unset boxes only shorten the code.
        string[] strArray = { Pass1!, Pass2!, Pass3!, Pass4!, Pass5!, Pass6! };
        ActivationCode = string.Join("", strArray);
    }

    /// <summary>
    /// Validates the email.
    /// </summary>
    /// <param name="email">The email.</param>
    /// <returns></returns>
    private static bool ValidateEmail(string? email)
    {
        // Case-insensitive match of the whole string against RegexEmail; null or empty gives
        // false.
        return !string.IsNullOrEmpty(email) && System.Text.RegularExpressions.Regex.IsMatch(email, RegexEmail, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Networks the check.
    /// </summary>
    private async Task NetworkCheck()
    {
        // Updates isInternet for the auto-submit decision in Textchanged.
        isInternet = await _networkMonitor.IsInternetAvailable();
    }

    /// <summary>
    /// Validates the input.
    /// </summary>
    /// <returns></returns>
    private bool ValidateInput()
    {
        // The checks run in order and the first failure sets its own ErrorMessage: missing input,
        // then an invalid email, then a code with letters or fewer than six characters.
        if (HasNotEnteredEmailOrActivationCode())
        {
            ErrorMessage = ResourceFile.Error_PleaseEnterEmailAddressInvitationCode;
            return false;
        }

        if (!ValidateEmail(Email!.Trim()) || string.IsNullOrEmpty(Email))
        {
            ErrorMessage = ResourceFile.Error_PleaseEnterValidEmail;
            return false;
        }

        // Digits are already enforced per box by regexNumeric; this check rejects letters and
        // short codes. Example: "12a456" and "12345" both fail.
        if (ActivationCode!.Any(c => char.IsLetter(c)) || ActivationCode.Length < 6)
        {
            ErrorMessage = ResourceFile.Error_PleaseEnterValidInvitationCode;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Handles the user registration with portal.
    /// </summary>
    private async Task NextCommandAsync()
    {
        // Rebuilt before validation because this can run from NextCommand without a text change
        // just before it.
        SetActivationCode();

        if (!ValidateInput())
        {
            return;
        }

        // The network is checked only after local validation passes, so input errors show even
        // when offline.
        if (!await CheckInternet())
        {
            return;
        }

        try
        {
            ErrorMessage = string.Empty;
            SetBusyState(true);

            // Org codes of local users already stored under this email, used to spot a repeat
            // registration into the same organization.
            var userList = await _userService.GetAllUsersByEmailAsync(Email.Trim());
            var orgcodes = userList?.Select(user => user?.OrgCode).ToList();

            // ConfigureAwait(true) resumes on the captured context, so the property updates below
            // run on the UI thread.
            UserRegistrationResponseDto response = await _userService.CheckEmailExistInPortalAsync(Email.Trim(), ActivationCode).ConfigureAwait(true);

            // Worked out before the success check, from the org code the portal returns.
            bool isOrgcodeExist = orgcodes!.Contains(response.OrgCode);

            // A portal rejection shows its message, or an empty one if none is given, and stops
            // here.
            if (!response.IsSuccess)
            {
                ErrorMessage = response.ErrorMessage ?? "";
                SetBusyState(false);
                return;
            }

            // A known org with any result code other than DeviceDeletedUserErrorCode goes to the
            // overwrite page for the matching local user instead of the normal next step.
            if (response.ResultCode != DeviceDeletedUserErrorCode && isOrgcodeExist)
            {
                UserEntity TargetUser = await _userRepository.GetUserByEmailOrgNameAsync(Email, response.OrgCode);
                RaiseLoadOverWritePageEvent(Email, ActivationCode, TargetUser.Id);
                SetBusyState(false);
                return;
            }

            SetBusyState(false);

            // Dedicated devices go to two-step verification and all others go to the version page.
            var page = DeviceHelper.GetDeviceType() == ResourceFile.Dedicated ? AppPage.TwoStepVerification : AppPage.Version;

            var ed = new PageReloadEventData()
            {
                Email = Email.Trim(),
                ActiveCode = ActivationCode,
                AppPage = page,
                IsSubPage = true,
                IsVersionPageSkip = true,
            };

            // The form is cleared before the event is published; the event data keeps the values
            // captured above, and the page is empty if shown again.
            ResetForm();
            _eventAggregator.GetEvent<PageReloadEvent>().Publish(ed);
        }
        catch (Exception ex)
        {
            // Any exception from the service or repository calls is logged and ends with the
            // generic error and busy cleared.
            _logger.LogError(ex, string.Empty);
            SetBusyState(false);
            ErrorMessage = ResourceFile.Error_AnUnhandledErrorOccured;
        }
    }

    private void RaiseLoadOverWritePageEvent(string email, string activationCode, int userid)
    {
        // Carries the id of the existing user record and puts the email in both email fields for
        // the overwrite page.
        var overWriteEventData = new PageReloadEventData()
        {
            UserId = userid,
            AppPage = AppPage.OverwriteReg,
            IsAppLatestVersion = IsAppLatestVersion,
            IsVersionPageSkip = true,
            EmailReg = email,
            Email = email,
            ActiveCode = activationCode
        };

        _eventAggregator.GetEvent<PageReloadEvent>().Publish(overWriteEventData);
    }

    /// <summary>
    /// Hases the not entered email or activation code.
    /// </summary>
    /// <returns></returns>
    private bool HasNotEnteredEmailOrActivationCode()
    {
        // True when the trimmed email or the joined code is null or empty.
        return (string.IsNullOrEmpty(Email?.Trim()) || string.IsNullOrEmpty(ActivationCode));
    }

    /// <summary>
    /// Moves to next control.
    /// </summary>
    private static void MoveToNextControl(bool canMove)
    {
        // Called with false when a box was cleared or rejected, leaving focus where it is.
        if (!canMove)
        {
            return;
        }

        if (Keyboard.FocusedElement is UIElement keyboardFocus)
        {
            keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }

    /// <summary>
    /// Resets the form.
    /// </summary>
    public override void ResetForm()
    {
        // Returns to the load state: empty email and code, all boxes cleared and only the first
        // box enabled; setting Email also works out the submit state again.
        Email = string.Empty;
        ActivationCode = string.Empty;
        Pass1 = string.Empty;
        Pass2 = string.Empty;
        Pass3 = string.Empty;
        Pass4 = string.Empty;
        Pass5 = string.Empty;
        Pass6 = string.Empty;
        IsEnabledPass1 = true;
        IsEnabledPass2 = false;
        IsEnabledPass3 = false;
        IsEnabledPass4 = false;
        IsEnabledPass5 = false;
        IsEnabledPass6 = false;
    }

    #endregion Public Methods
}
