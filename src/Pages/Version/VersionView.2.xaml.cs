/*
 * Code-behind for the version control; the constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Version
{
    public partial class VersionView : UserControl
    {
        public VersionView()
        {
            InitializeComponent();
        }
    }
}
