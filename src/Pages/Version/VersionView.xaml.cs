using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Version
{
    /// <summary>
    /// Interaction logic for VersionView.xaml
    /// </summary>
    public partial class VersionView : UserControl
    {
        public VersionView()
        {
            // Builds the controls declared in VersionView.xaml; named elements stay null until
            // then.
            InitializeComponent();
        }
    }
}
