/*
 * Code-behind for a login control: when loaded it starts a PipeServer listening on a background
 * task and stores each message it delivers, on the UI thread, as the global auth code. It also
 * hands DataContext changes, view-model property changes and pin box edits to PinBoxHelper, which
 * keeps the box and a LoginViewModel in step.
 */
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.Helpers;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Solviren.App.Desktop.Pages.Login
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {
        private PipeServer? _pipeServer;
        public LoginView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 🔹 Start the Named Pipe server
            _pipeServer = new PipeServer(OnAuthCodeReceived);
            // StartListening runs on a thread-pool task so that waiting for pipe clients does not
            // block the UI thread while the control is shown.
            Task.Run(() => _pipeServer.StartListening());
        }

        private void OnAuthCodeReceived(string message)
        {
            // The callback can arrive on the listener's thread; Invoke runs the assignment on the
            // UI thread and blocks the caller until it has been written.
            Dispatcher.Invoke(() =>
            {
                GlobalVariables.UrlParameterAuthCode = message;
            });
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Forwards the DataContext change and the handler to PinBoxHelper, which decides what
            // to subscribe to.
            PinBoxHelper.Follow(e, ViewModel_PropertyChanged);
        }

        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            PinBoxHelper.CopyToBox(this, sender, e.PropertyName);
        }

        private void PinBox_Changed(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginViewModel viewModel)
            {
                // Box edits are ignored unless the DataContext is a LoginViewModel; its
                // PassChanged is passed along to PinBoxHelper.
                PinBoxHelper.CopyFromBox(sender, viewModel, viewModel.PassChanged);
            }
        }
    }
}
