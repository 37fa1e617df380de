namespace Solviren.App.Desktop.Services.Enums;

/// <summary>
/// True while a Windows Hello prompt is showing; the idle logout waits while it is set.
/// </summary>
public static class WindowsHello
{
    public static bool IsInProgress { get; set; }
}
