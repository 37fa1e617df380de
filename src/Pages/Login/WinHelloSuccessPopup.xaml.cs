/*
 * Code-behind for a popup control that only loads its XAML-defined content when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Login
{
    /// <summary>
    /// Interaction logic for WinHelloSuccessPopup.xaml
    /// </summary>
    public partial class WinHelloSuccessPopup : UserControl
    {
        public WinHelloSuccessPopup()
        {
            InitializeComponent();
        }
    }
}
