namespace Solviren.App.Desktop.Core;

/// <summary>
/// The pages a PageReloadEvent can ask for; CoreService.NavigatePage maps each to its view model.
/// </summary>
public enum AppPage
{
    Login,
    Registration,
    UserRegistration,
    AddUserRegistration,
    UserReg,
    UserRegDedicatedMode,
    RegistrationConfirm,
    OverwriteReg,
    Authentication,
    TwoDigitAuth,
    TwoDigitReg,
    SelectBarcodeScanner
}
