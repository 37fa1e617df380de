using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Registration;

/// <summary>
/// Interaction logic for WinHelloChoosePage.xaml
/// </summary>
public partial class WinHelloChoosePage : UserControl
{
    public WinHelloChoosePage()
    {
        // Builds the named controls declared in the XAML.
        InitializeComponent();
    }
}
