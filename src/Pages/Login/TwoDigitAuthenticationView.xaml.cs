using System.Windows.Controls;


namespace Solviren.App.Desktop.Pages.Login;

/// <summary>
/// Interaction logic for TwoDigitAuthenticationView.xaml
/// </summary>
public partial class TwoDigitAuthenticationView : UserControl
{
    public TwoDigitAuthenticationView()
    {
        // Builds both text boxes from the XAML; their fields are null until then.
        InitializeComponent();
    }
}
