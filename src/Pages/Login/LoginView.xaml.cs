using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Services.Models;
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
            // Listening runs on a thread-pool thread so the Loaded handler does not block the UI.
            Task.Run(() => _pipeServer.StartListening());
        }

        private void OnAuthCodeReceived(string message)
        {
            // The pipe calls back off the UI thread. Invoke marshals the assignment and blocks the
            // listener until it is done.
            Dispatcher.Invoke(() =>
            {
                GlobalVariables.UrlParameterAuthCode = message;
            });
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyPropertyChanged oldViewModel)
            {
                oldViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            if (e.NewValue is INotifyPropertyChanged newViewModel)
            {
                newViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// A PasswordBox value cannot be bound, so a digit the view model sets (a cleared or reset
        /// box) is copied here to the box named after it: Pass1 to txtpass1.
        /// </summary>
        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (FindName("txt" + e.PropertyName?.ToLowerInvariant()) is PasswordBox box)
            {
                var value = sender?.GetType().GetProperty(e.PropertyName!)?.GetValue(sender) as string ?? string.Empty;
                if (box.Password != value)
                {
                    box.Password = value;
                }
            }
        }

        /// <summary>
        /// A digit typed in a box, masked or not, goes to the view model property named by the
        /// box's Tag and then to PassChanged with that name. A change that came from the view
        /// model already matches it and is not sent back.
        /// </summary>
        private void PinBox_Changed(object sender, RoutedEventArgs e)
        {
            if (DataContext is not SaveAudit viewModel)
            {
                return;
            }
            var name = (string)((FrameworkElement)sender).Tag;
            var value = sender is PasswordBox box ? box.Password : ((TextBox)sender).Text;
            var property = typeof(SaveAudit).GetProperty(name)!;
            if ((property.GetValue(viewModel) as string ?? string.Empty) == value)
            {
                return;
            }
            property.SetValue(viewModel, value);
            viewModel.PassChanged.Execute(name);
        }
    }
}
