using System.Windows;
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Registration
{
    public partial class ConfirmRegistrationView : UserControl
    {
        /// <summary>
        /// Builds six PIN boxes and six confirmation boxes from XAML.
        /// </summary>
        public ConfirmRegistrationView()
        {
            InitializeComponent();
        }
    }
}
