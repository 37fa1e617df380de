namespace Solviren.App.Desktop.Services.Dto
{
    /// <summary>
    /// Result of the registration check, the registration and the device removal. The server's
    /// data binds by member name (orgCode, userName, alert).
    /// </summary>
    public class UserRegistrationResponseDto
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string OrgCode { get; set; } = string.Empty;
        public UserAlertDto? alert { get; set; }
    }

    public class UserAlertDto
    {
        public string message { get; set; } = string.Empty;
    }
}
