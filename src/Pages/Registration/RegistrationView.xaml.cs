/*
 * Code-behind for the registration view: it only loads the XAML-defined content and adds no logic.
 */
namespace Solviren.App.Desktop.Pages.Registration
{
    using System.Windows;
    using System.Windows.Controls;
    using Solviren.App.Desktop.Core;

    /// <summary>
    /// Interaction logic for RegistrationView.xaml
    /// </summary>
    public partial class RegistrationView : UserControl
    {
        public RegistrationView()
        {
            InitializeComponent();
        }
    }
}
