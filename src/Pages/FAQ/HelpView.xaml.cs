using System.Windows;
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.FAQ
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl
    {
        public HelpView()
        {
            // Elements named in HelpView.xaml exist only after this call.
            InitializeComponent();
        }

    }
}
