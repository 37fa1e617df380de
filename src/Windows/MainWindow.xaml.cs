/*
 * Main window that closes any open SplashWindow once its own content has rendered, and shuts down
 * the whole application when Escape is pressed.
 */
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace Solviren.App.Desktop.Windows
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // FirstOrDefault with ?. makes this a no-op when no splash window is open.
            Application.Current.Windows.OfType<SplashWindow>().FirstOrDefault()?.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // This ends the whole application, not just this window.
                Application.Current.Shutdown();
            }
        }
    }
}
