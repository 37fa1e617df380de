using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Registration;

/// <summary>
/// Interaction logic for WinHelloChoosePage.xaml
/// </summary>
public partial class WinHelloChoosePage : UserControl
{
    /// <summary>
    /// Loads the XAML layout; the page has no logic of its own.
    /// </summary>
    public WinHelloChoosePage()
    {
        InitializeComponent();
    }
}
