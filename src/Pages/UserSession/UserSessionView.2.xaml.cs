/*
 * Code-behind for the user session control; the constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.UserSession
{
    public partial class UserSessionView : UserControl
    {
        public UserSessionView()
        {
            InitializeComponent();
        }
    }
}
