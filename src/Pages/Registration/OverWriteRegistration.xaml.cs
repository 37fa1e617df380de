/*
 * Code-behind that shows the element rect only while btnYes has keyboard focus, and gives btnYes
 * focus once the control loads.
 */
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Registration
{
    public partial class OverWriteRegistration : UserControl
    {
        public OverWriteRegistration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Showing rect here as well covers a Focus call that fails, since GotFocus would not fire
        /// then.
        /// </summary>
        private void OverWriteRegistration_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            rect.Visibility = System.Windows.Visibility.Visible;
            btnYes.Focus();
        }

        private void BtnYes_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            rect.Visibility = System.Windows.Visibility.Visible;
        }

        private void BtnYes_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            rect.Visibility= System.Windows.Visibility.Hidden;
        }
    }
}
