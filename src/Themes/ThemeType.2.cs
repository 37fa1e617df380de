/*
 * Three theme choices; Dark is 0, so default(ThemeType) is Dark.
 */
namespace Solviren.App.Desktop.Themes {
    public enum ThemeType {
        Dark,
        Red,
        Light
    }
}
