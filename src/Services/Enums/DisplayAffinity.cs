/*
 * Window display-affinity values carrying the Win32 WDA constant numbers, backed by uint.
 */
using System.Windows;
using System.Windows.Interop;
using Window = System.Windows.Window;
namespace Solviren.App.Desktop.Services.Enums
{
    public enum DisplayAffinity : uint
    {
        None = 0x00000000,
        Monitor = 0x00000001,
        ExcludeFromCapture = 0x00000011
    }
}
