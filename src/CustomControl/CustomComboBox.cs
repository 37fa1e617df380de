using System.Windows.Controls;

namespace Solviren.App.Desktop.CustomControl;

/// <summary>
/// The login page's account picker.
/// </summary>
public class CustomComboBox : ComboBox
{
}
