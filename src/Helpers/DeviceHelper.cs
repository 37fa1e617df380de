using Solviren.App.Desktop.Resource;
using System.Configuration;

namespace Solviren.App.Desktop.Helpers
{
    /// <summary>
    /// The device type comes from the DeviceType setting in App.config: "Dedicated" for a device
    /// used by one person, anything else or no setting for a shared device.
    /// </summary>
    public static class DeviceHelper
    {
        public static string GetDeviceType()
        {
            return string.Equals(ConfigurationManager.AppSettings["DeviceType"], ResourceFile.Dedicated, StringComparison.OrdinalIgnoreCase)
                ? ResourceFile.Dedicated
                : ResourceFile.Shared;
        }
    }
}
