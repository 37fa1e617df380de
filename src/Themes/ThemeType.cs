/*
 * Lists three theme choices; Dark, being first, is the default value zero.
 */
namespace Solviren.App.Desktop.Themes
{
    public enum ThemeType
    {
        Dark,
        Red,
        Light
    }
}
