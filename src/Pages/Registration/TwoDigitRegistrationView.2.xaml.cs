/*
 * Code-behind for a registration user control whose constructor only loads its XAML-defined
 * content.
 */
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Registration
{
    /// <summary>
    /// Interaction logic for TwoDigitRegistrationView.xaml
    /// </summary>
    public partial class TwoDigitRegistrationView : UserControl
    {
        public TwoDigitRegistrationView()
        {
            InitializeComponent();
        }
    }
}
