/*
 * Code-behind for a two-button prompt. On load, rect is shown and btnYes gets focus. Button focus
 * events then show rect when a button gains focus and hide it when focus is lost.
 */
using System.Windows;
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Registration
{
    public partial class OverWriteRegistration : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OverWriteRegistration"/> class.
        /// </summary>
        public OverWriteRegistration()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            rect.Visibility = Visibility.Visible;
            btnYes.Focus();
        }

        private void Button_GotFocus(object sender, RoutedEventArgs e)
        {
            rect.Visibility = Visibility.Visible;
        }

        private void Button_LostFocus(object sender, RoutedEventArgs e)
        {
            // Hidden keeps rect's layout space, so the buttons do not shift when the highlight
            // disappears.
            rect.Visibility = Visibility.Hidden;
        }
    }
}
