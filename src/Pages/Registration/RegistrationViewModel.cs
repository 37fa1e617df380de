/*
 * Runs the registration page, which takes an email and a six-digit code typed into six
 * one-character boxes, keeps the submit button's enabled state current and sends the pair to the
 * user service. Every edit to a box, the email or the consent checkbox goes through Check, which
 * rebuilds ActivationCode from the boxes and recomputes IsSubmitBtnEnable. TextChangedAsync
 * handles paste, digit-only input and moving focus forward, and BackSpacePressed clears boxes and
 * moves focus back. When the sixth box is filled with the checkbox ticked and the network
 * available, the form submits itself through CheckEmailExistInPortalAsync. That method then
 * publishes a PageReloadEvent that goes either to the overwrite-registration page or to the next
 * registration page.
 */
#region Using Directives

using Microsoft.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.ViewModels;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Solviren.App.Desktop.Core;

#endregion

namespace Solviren.App.Desktop.Pages.Registration;

/// <summary>
/// Extends PasscodeViewModelBase, which supplies ErrorMessage, ActivationCode, the IsEnabledPass1–6
/// flags, busy state, CheckInternet, the network monitor and the version helpers used here.
/// </summary>
public class RegistrationViewModel : PasscodeViewModelBase
{
    #region Constant

    private readonly IUserService _userService;
    private readonly IUserRepository _userRepository;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILogger _logger;
    private readonly IValidationService _validationService;
    private const int DeviceDeletedUserErrorCode = 40;
    #endregion

    #region Fields

    private const string RegexEmail = @"^[a-zA-Z0-9.!#$%&'*+\/=?^_`{|}~-]+@[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?(?:\.[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?)+$";
    private string _email;
    private string _pass1;
    private string _pass2;
    private string _pass3;
    private string _pass4;
    private string _pass5;
    private string _pass6;
    /// <summary>
    /// Network result stored by RefreshInternetStateAsync and read by the Pass6 branch of
    /// TextChangedAsync straight afterwards.
    /// </summary>
    private bool isInternet;

    private ICommand _nextCommand;
    private bool _checkboxIsChecked;
    /// <summary>
    /// Pass6 as of the last non-deleting edit, so that a shorter new value can be recognised as a
    /// deletion and skip auto-submit.
    /// </summary>
    private string? previousPass6=string.Empty;
    private ICommand _textChanged;
    private ICommand? _gotFocusCommand;
    private ICommand? _backSpaceCommand;
    private ICommand? _leftKeyPressedCommand;
    private ICommand? _rightKeyPressedCommand;
    private ICommand _checkBoxCheckedCommand;
    private ICommand _checkBoxUnCheckedCommand;
    private ICommand _privacyPolicyClickedCommand;
    private ICommand _termsAndConditionClickedCommand;
    private ICommand? _registerControlLoaded;
    /// <summary>
    /// The pattern also matches the empty string, so a cleared box passes the check and is not
    /// wiped a second time.
    /// </summary>
    private readonly Regex regexNumeric = new("^[0-9]*$");
    private ICommand? _remindmeLaterCommand;
    #endregion

    #region Constructor

    /// <summary>
    /// Leaves every service field unset, so commands that reach the user service, repository,
    /// logger or event aggregator need the injecting constructor.
    /// </summary>
    public RegistrationViewModel()
    {
    }

    public RegistrationViewModel(IUserService userService, IEventAggregator eventAggregator, IValidationService validationService, IUserRepository userRepository,ILogger<RegistrationViewModel> logger)
    {
        _userService = userService;
        _userRepository = userRepository;
        _eventAggregator = eventAggregator;
        this._logger = logger;
        this._validationService = validationService;
        ImageSource = @"\Image\Registration-Icon.png";
        ActiveImageSource = @"\Image\active_registration.png";
        WarningImageSource= @"\Image\Warning-Icon.png";
        SuccessImageSource= @"\Image\Vector.png";
        MinVersionImageSource = @"\Image\MinVersion.png";
        LatestVersionImageSource = @"\Image\LatestVersion.png";
        // Starts out not busy; the loaded command and the submit paths turn busy on and off around
        // their awaits.
        SetBusyState(false);
        Name = Resource.ResourceFile.Menu_UserRegistration;
    }
    #endregion

    #region Properties
    public override string Email
    {
        get => _email;
        set
        {
            // Email is kept lower-case, and each change recomputes the submit button through
            // Check.
            SetProperty(ref _email, value.ToLower());
            Check();
        }
    }
    /// <summary>
    /// The six code boxes, each meant to hold one digit; together they are joined into
    /// ActivationCode by SetActivationCode.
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
    /// Only the two checkbox commands set this, and each of them calls Check afterwards.
    /// </summary>
    public bool CheckboxIsChecked
    {
        get => _checkboxIsChecked;
        set => SetProperty(ref _checkboxIsChecked, value);
    }


    /// <summary>
    /// Each command is created on first access and cached, so bindings always get the same
    /// instance.
    /// </summary>
    public ICommand NextCommand => _nextCommand ??= new AsyncRelayCommand(CheckEmailExistInPortalAsync);
    /// <summary>
    /// TextChangedAsync's returned task is discarded here, so the command returns before any
    /// network or portal work in the Pass6 branch has finished.
    /// </summary>
    public ICommand TextChanged => _textChanged ??= new RelayCommand(name => TextChangedAsync(name));

    public ICommand GotFocusCommand => _gotFocusCommand ??= new RelayCommand(_ => ValidateEmail());

    public ICommand BackSpaceCommand => _backSpaceCommand ??= new RelayCommand(BackSpacePressed);

    public ICommand LeftKeyPressedCommand => _leftKeyPressedCommand ??= new RelayCommand(_ => LeftKeyPressed());

    public ICommand RightKeyPressedCommand => _rightKeyPressedCommand ??= new RelayCommand(_ => RightKeyPressed());

    public ICommand CheckBoxCheckedCommand => _checkBoxCheckedCommand ??= new RelayCommand(_ => CheckboxChecked());

    public ICommand CheckBoxUnCheckedCommand =>
        _checkBoxUnCheckedCommand ??= new RelayCommand(_ => CheckboxUnchecked());

    public ICommand PrivacyPolicyClickedCommand => _privacyPolicyClickedCommand ??=
        new RelayCommand(_ =>  OpenPrivacyPolicy());

    public ICommand TermsAndConditionClickedCommand => _termsAndConditionClickedCommand ??=
        new RelayCommand(_ => OpenTermAndConditions());

    /// <summary>
    /// Bound to the page's load event; resets the code boxes and checks the app version.
    /// </summary>
    public ICommand RegisterControlLoaded => _registerControlLoaded ??= new AsyncRelayCommand(OnRegisterControlLoaded);
    #endregion

    #region Methods
    /// <summary>
    /// An empty, blank or badly formed email sets the validation message, and a valid one clears
    /// it.
    /// </summary>
    private void ValidateEmail()
    {
        if (string.IsNullOrEmpty(Email) || string.IsNullOrWhiteSpace(Email) || !IsValidEmail(Email.Trim()))
        {
            ErrorMessage = Resource.ResourceFile.Error_PleaseEnterValidEmail;
            return;
        }
        ErrorMessage = string.Empty;
    }

    private void CheckboxChecked()
    {
        CheckboxIsChecked = true;
        Check();
    }

    private void CheckboxUnchecked()
    {
        CheckboxIsChecked = false;
        Check();
    }

    private static void OpenPrivacyPolicy()
    {
        // UseShellExecute lets the operating system open the resource URL with its default
        // handler.
        Process.Start(new ProcessStartInfo { FileName = ResourceFile.Url_PrivacyPolicy, UseShellExecute = true });
    }

    private static void OpenTermAndConditions()
    {
        Process.Start(new ProcessStartInfo { FileName = ResourceFile.Url_TermsCondition, UseShellExecute = true });
    }

    public ICommand RemindmeLaterCommand => _remindmeLaterCommand ??= new RelayCommand(_ => RemindmeLaterAsync());

    /// <summary>
    /// Sets the same flag that OnRegisterControlLoaded fills from the version comparison, so the
    /// version prompt's condition is treated as settled.
    /// </summary>
    public void RemindmeLaterAsync()
    {
        IsUpdatedVersion = true;
    }

    /// <summary>
    /// Delegates to the base class using the injected validation service.
    /// </summary>
    public Task<bool> CompareVersionAsync() => EvaluateAppVersionAsync(_validationService);
   
    /// <summary>
    /// The parameter is the name of the box that received Backspace. A non-empty box is cleared and
    /// keeps focus. An empty box clears the box before it and moves focus back, so pressing
    /// Backspace on an empty Pass3 clears Pass2 and focuses it. Pass1 is only cleared and never
    /// moves focus.
    /// </summary>
    private void BackSpacePressed(object obj)
    {
        string keyNumber = (string)obj;
        bool isMoveToPreviousControl = false;
        switch (keyNumber)
        {
            case "Pass1":
                Pass1 = string.Empty;
                ErrorMessage = string.Empty;
                break;
            case "Pass2":
                if (!string.IsNullOrEmpty(Pass2))
                {
                    Pass2 = string.Empty;
                    isMoveToPreviousControl = false;
                }
                else
                {
                    isMoveToPreviousControl = true;
                    Pass1 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
            case "Pass3":
                if (!string.IsNullOrEmpty(Pass3))
                {
                    Pass3 = string.Empty;
                    isMoveToPreviousControl = false;
                }
                else
                {
                    isMoveToPreviousControl = true;
                    Pass2 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
            case "Pass4":
                if (!string.IsNullOrEmpty(Pass4))
                {
                    Pass4 = string.Empty;
                    isMoveToPreviousControl = false;
                }
                else
                {
                    isMoveToPreviousControl = true;
                    Pass3 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
            case "Pass5":
                if (!string.IsNullOrEmpty(Pass5))
                {
                    Pass5 = string.Empty;
                    isMoveToPreviousControl = false;
                }
                else
                {
                    isMoveToPreviousControl = true;
                    Pass4 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
            case "Pass6":
                if (!string.IsNullOrEmpty(Pass6))
                {
                    Pass6 = string.Empty;
                    isMoveToPreviousControl = false;
                }
                else
                {
                    isMoveToPreviousControl = true;
                    Pass5 = string.Empty;
                }
                ErrorMessage = string.Empty;
                break;
        }
        // Moves to the previous element in keyboard traversal order, so this relies on the boxes'
        // tab order matching Pass1 to Pass6.
        if (isMoveToPreviousControl)
        {
            (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
        }
        
    }

    /// <summary>
    /// Handles a short paste into Pass1: 2 to 5 characters are cut down to the first one, so "123"
    /// becomes "1". Six characters fall through to SplitText.
    /// </summary>
    private bool PasteText()
    {
        if (!string.IsNullOrEmpty(Pass1) && Pass1.Length > 1 && Pass1.Length < 6)
        {
            Pass1 = Pass1[0]+string.Empty;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Spreads a six-character value in Pass1 over all six boxes after trimming. " 123456" becomes
    /// "1", "2", "3", "4", "5", "6", and focus moves on.
    /// </summary>
    private bool SplitText()
    {
        if (!string.IsNullOrEmpty(Pass1) && Pass1.Trim().Length == 6)
        {
            char[] numbers = Pass1.Trim().ToCharArray();
            Pass1 = numbers[0] + string.Empty;
            Pass2 = numbers[1] + string.Empty;
            Pass3 = numbers[2] + string.Empty;
            Pass4 = numbers[3] + string.Empty;
            Pass5 = numbers[4] + string.Empty;
            Pass6 = numbers[5] + string.Empty;
            MoveToNextControl(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs for every change in any code box. Check runs first so the button reflects the new text.
    /// Paste handling always looks at Pass1, whichever box changed.
    /// </summary>
    private async Task TextChangedAsync(object name)
    {
        Check();
        var keyNumber = (string)name;
        var isMoveToNextControl = false;
        // A handled paste or split returns early, so the per-box logic and focus move below are
        // skipped.
        if (PasteText())
        {
            return;
        }

        if (SplitText())
        {
            return;
        }

        switch (keyNumber)
        {
            case "Pass1":
                // A filled box enables the next one and moves focus to it. The next box is
                // disabled again only when this box is cleared and the next box is also empty.
                if (!string.IsNullOrEmpty(Pass1))
                {
                    isMoveToNextControl = true;
                    IsEnabledPass2 = true;
                }
                else if (string.IsNullOrEmpty(Pass2))
                {
                    IsEnabledPass2 = false;
                    isMoveToNextControl = false;
                }

                // Non-digit input is erased, and the method returns before focus moves on.
                if (!regexNumeric.IsMatch(Pass1))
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
                else if (string.IsNullOrEmpty(Pass3))
                {
                    IsEnabledPass3 = false;
                    isMoveToNextControl = false;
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
                    isMoveToNextControl = true;
                    IsEnabledPass4 = true;
                }
                else if (string.IsNullOrEmpty(Pass4))
                {
                    IsEnabledPass4 = false;
                    isMoveToNextControl = false;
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
                    isMoveToNextControl = true;
                    IsEnabledPass5 = true;
                }
                else if (string.IsNullOrEmpty(Pass5))
                {
                    IsEnabledPass5 = false;
                    isMoveToNextControl = false;
                }

                if (!regexNumeric.IsMatch(Pass4))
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
                else if (string.IsNullOrEmpty(Pass6))
                {
                    IsEnabledPass6 = false;
                    isMoveToNextControl = false;
                }

                if (!regexNumeric.IsMatch(Pass5))
                {
                    Pass5 = string.Empty;
                    return;
                }
                break;

            // The last box never enables anything further. Its job is to decide whether to
            // auto-submit.
            case "Pass6":
                if (!regexNumeric.IsMatch(Pass6))
                {
                    Pass6 = string.Empty;
                    return;
                }

                if (!IsValidEmail(Email))
                {
                    isMoveToNextControl = false;
                }
                // A shorter value means a character was deleted, so the new value is recorded and
                // no network check or submit happens.
                if (Pass6.Length< previousPass6.Length)
                {
                    previousPass6= Pass6;
                    return;
                }
                // The submit button is turned off while the device check and any auto-submit
                // run, and recomputed afterwards.
                IsSubmitBtnEnable=false;
                SetBusyState(true);
                await RefreshInternetStateAsync();
                previousPass6 = Pass6;
                // Auto-submit happens only when the checkbox is ticked and the network check just
                // done found a connection. Check recomputes the button state either way.
                if (CheckboxIsChecked && isInternet)
                {
                    await CheckEmailExistInPortalAsync();
                    Check();
                }
                else
                {
                    Check();
                }
                SetBusyState(false);
                break;
        }

        MoveToNextControl(isMoveToNextControl);
    }

    /// <summary>
    /// Unticking the checkbox first also recomputes the submit state. If there is no connection the
    /// method returns early, leaving the box states as they were, and the finally block still
    /// clears busy.
    /// </summary>
    private async Task OnRegisterControlLoaded()
    {
        SetBusyState(true);
        try
        {
            CheckboxUnchecked();
            if (!await CheckInternet())
            {
                return;
            }

            ErrorMessage = string.Empty;
            IsEnabledPass1 = true;
            IsEnabledPass2 = false;
            IsEnabledPass3 = false;
            IsEnabledPass4 = false;
            IsEnabledPass5 = false;
            IsEnabledPass6 = false;
            // Compares the app version through the base class and stores the result in
            // IsUpdatedVersion.
            IsUpdatedVersion = await CompareVersionAsync();
        }
        finally
        {
            SetBusyState(false);
        }
    }

    /// <summary>
    /// The button is enabled only when the joined code is 6 characters after trimming, the email is
    /// non-empty and valid, and the consent box is ticked.
    /// </summary>
    private void Check()
    {
        SetActivationCode();
        IsSubmitBtnEnable = ActivationCode!.Trim().Length == 6 && !string.IsNullOrEmpty(Email) && IsValidEmail(Email.Trim()) && CheckboxIsChecked;
    }

    /// <summary>
    /// string.Join treats null parts as empty, so boxes "1", "2" and four null boxes give "12".
    /// </summary>
    public void SetActivationCode()
    {
        string[] codeParts = { Pass1, Pass2, Pass3, Pass4, Pass5, Pass6 };
        ActivationCode = string.Join("", codeParts);
    }

    /// <summary>
    /// A null email returns false before the regex runs.
    /// </summary>
    private static bool IsValidEmail(string email)
    {
        return email != null && Regex.IsMatch(email, RegexEmail, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// This only refreshes isInternet. TextChangedAsync reads that value right after it returns to decide
    /// whether to auto-submit.
    /// </summary>
    private async Task RefreshInternetStateAsync()
    {
        isInternet = await this._networkMonitor.IsInternetAvailable();
    }

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure: missing email or code, then
    /// invalid email, then a code that contains a letter or is shorter than 6. For example,
    /// "12a456" fails only the last check.
    /// </summary>
    private bool ValidateForm()
    {
        if (IsEmptyEmailOrActivationCode())
        {
            ErrorMessage = ResourceFile.Error_PleaseEnterEmailAddressInvitationCode;
            return false;
        }

        if (!IsValidEmail(Email.Trim()) || string.IsNullOrEmpty(Email))
        {
            ErrorMessage = ResourceFile.Error_PleaseEnterValidEmail;
            return false;
        }

        if (ActivationCode.Any(char.IsLetter) || this.ActivationCode.Length < 6)
        {
            ErrorMessage = ResourceFile.Error_PleaseEnterValidInvitationCode;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Submits the form. The code is rebuilt, the form validated and the connection checked; if any
    /// of these fails, the method returns with nothing sent. Otherwise the portal's answer is
    /// matched against local users with the same email to choose the next page.
    /// </summary>
    private async Task CheckEmailExistInPortalAsync()
    {
        SetActivationCode();
        if (ValidateForm())
        {
            if (await CheckInternet())
            {
                try
                {
                    ErrorMessage = string.Empty;
                    SetBusyState(true);
                    // Collects the organisation codes of local users registered with this email,
                    // so the portal's organisation can be looked up among them.
                    var usersWithEmail = await _userService.GetAllUsersByEmailAsync(Email.Trim());
                    var organizationList = usersWithEmail.Select(o => o?.OrgCode).ToList();
                    // ConfigureAwait(true) resumes on the captured context, so the property
                    // updates and event publishing after this await run on the UI thread.
                    var response = await _userService
                        .CheckEmailExistInPortalAsync(Email.Trim(), ActivationCode).ConfigureAwait(true);
                    var isExistEmail = organizationList.Contains(response.OrgCode);
                    // A failed portal response shows the portal's message, or an empty one, and
                    // the page stays where it is.
                    if (!response.IsSuccess)
                    {
                        ErrorMessage = response.ErrorMessage ?? "";
                        SetBusyState(false);
                        return;
                    }

                    // If the email is already registered locally for the same organisation and the
                    // portal did not report DESKTOP_APP_REMOVED, the user goes to overwrite
                    // registration with the local user's id. Otherwise a new registration
                    // continues.
                    if (response.Code != "DESKTOP_APP_REMOVED" && isExistEmail)
                    {
                        UserEntity user = await _userRepository.GetUserByEmailOrgNameAsync(Email, response.OrgCode);
                        RedirectToOverwriteRegistration(Email, ActivationCode, user.Id);
                        SetBusyState(false);
                    }
                    else
                    {
                        SetBusyState(false);
                        // Dedicated devices continue to the dedicated-mode registration page, and
                        // other devices to the standard one.
                        var appPage = DeviceHelper.GetDeviceType() == ResourceFile.Dedicated
                            ? AppPage.UserRegDedicatedMode
                            : AppPage.UserReg;
                        var pageReloadEventData = new PageReloadEventData
                        {
                            Email = Email.Trim(),
                            ActiveCode = ActivationCode,
                            AppPage = appPage,
                            IsSubPage = true,
                            IsVersionPageSkip = true
                        };
                        // The form is cleared before the event is published, while the email and
                        // code were already copied into the event data above.
                        ResetForm();
                        _eventAggregator.GetEvent<PageReloadEvent>().Publish(pageReloadEventData);

                    }
                }
                catch (Exception exception)
                {
                    // Any failure in the portal or repository calls is logged and shown as the
                    // generic error, and the page stays where it is.
                    this._logger.LogError(exception,string.Empty);
                    SetBusyState(false);
                    ErrorMessage = ResourceFile.Error_AnUnhandledErrorOccured;
                }
            }
        }
    }

    /// <summary>
    /// Sends the overwrite-registration page the local user id, the email and code, and the base
    /// class's latest-version flag.
    /// </summary>
    void RedirectToOverwriteRegistration(string email, string activeCode, int userId)
    {
        var pageReloadEventData = new PageReloadEventData
        {
            UserId= userId,
            AppPage = AppPage.OverwriteReg,
            IsAppLatestVersion= IsAppLatestVersion,
            IsVersionPageSkip=true,
            EmailReg = email,
            Email = email,
            ActiveCode = activeCode
        };
        _eventAggregator.GetEvent<PageReloadEvent>().Publish(pageReloadEventData);
    }

    /// <summary>
    /// The email counts as empty if it is blank; the code only if it is null or empty.
    /// </summary>
    private bool IsEmptyEmailOrActivationCode()
    {
        return string.IsNullOrWhiteSpace(Email) || string.IsNullOrEmpty(ActivationCode);
    }

    /// <summary>
    /// Clears the email, code and all six boxes, and returns box enabling to its starting state
    /// with only Pass1 editable. Setting Email also runs Check, which disables submit.
    /// </summary>
    public override void ResetForm()
    {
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
    #endregion
}
