using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Registration;

/// <summary>
/// Interaction logic for RegistrationView.xaml
/// </summary>
public partial class RegistrationView : UserControl
{
    /// <summary>
    /// Behaviour lives in commands bound in XAML; this holds no logic.
    /// </summary>
    public RegistrationView()
    {
        InitializeComponent();
    }
}
