/*
 * Gathers status codes as string constants, so every caller shares one spelling per code instead
 * of repeating literals.
 */
namespace Solviren.App.Desktop.Helpers
{
    public static class ResponseCodes
    {
        public const string UserExistInMultipleOrganization = "USER_EXIST_IN_MULTIPLE_ORGANIZATION";
        public const string TestDeviceSuccess = "TEST_DEVICE_SUCCESS";
        public const string TypeCodeLoginNotDone = "TYPECODE_LOGIN_NOT_DONE";
        public const string QrLoginNotDone = "QR_LOGIN_NOT_DONE";
        public const string ZidDoesnotExist = "ZID_DOESNOT_EXIST";
        public const string SuidDoesnotExist = "SUID_DOESNOT_EXIST";
        public const string RequestedZidDoesnotExist = "REQ_ZID_DOESNOT_EXIST";
        public const string DesktopAppRemoved = "DESKTOP_APP_REMOVED";
        /// <summary>
        /// Unlike the upper-case codes around it, this value is lower-case and hyphenated, so
        /// ordinary case-sensitive comparisons must match it exactly.
        /// </summary>
        public const string VerifyCode = "verify-code";
        public const string WEBAUTHN = "WEBAUTHN"; 
    }
}
