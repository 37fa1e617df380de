using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.UserSession
{
    /// <summary>
    /// Interaction logic for UserSessionView.xaml
    /// </summary>
    public partial class UserSessionView : UserControl
    {
        public UserSessionView()
        {
            // Builds the markup whose Loaded trigger runs PageLoadCommand, so logout starts on
            // load.
            InitializeComponent();
        }
    }
}
