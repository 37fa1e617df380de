using Solviren.App.Desktop.Resource;
using Windows.Security.Credentials;

namespace Solviren.App.Desktop.Helpers;

public static class PassKeyHelper
{
    /// <summary>
    /// Empty when Windows Hello can be used on this device, otherwise the message to show.
    /// </summary>
    public static async Task<string> ValidatePasskeySupportAsync()
    {
        return await KeyCredentialManager.IsSupportedAsync() ? string.Empty : ResourceFile.Error_Passkey_doesnotsupport;
    }
}
