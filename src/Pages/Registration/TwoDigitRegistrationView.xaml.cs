/*
 * WPF user control whose code only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Registration
{
    public partial class TwoDigitRegistrationView : UserControl
    {
        public TwoDigitRegistrationView()
        {
            // Named XAML elements stay null until this call.
            InitializeComponent();
        }
    }
}
