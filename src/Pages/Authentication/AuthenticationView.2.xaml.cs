/*
 * Fills the authentication code box from a message received over a pipe and submits it
 * automatically. The pipe listener starts on the thread pool at construction, and each message is
 * stored in a shared global. Layout passes copy that value into an empty box, and the text-changed
 * handler runs the authenticate button's command once the text length matches it.
 */
using Solviren.App.Desktop.Services.Models;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Authentication
{
    /// <summary>
    /// Interaction logic for AuthenticationView.xaml
    /// </summary>
    public partial class AuthenticationView : UserControl
    {
        private int count;
        private PipeServer _pipeServer;
        
        public AuthenticationView()
        {
            InitializeComponent();
            count = 0;
            _pipeServer = new PipeServer(HandleReceivedMessage);
            Task.Run(() => _pipeServer.StartListening());
        }
        private void HandleReceivedMessage(string message)
        {
            // The callback can arrive on the listener's background thread, so the write is moved
            // onto the UI thread, where LayoutUpdated reads the value.
            this.Dispatcher.Invoke(() =>
            {
                GlobalVariables.UrlParameterAuthCode = message;
            });
        }


        private void orgListView_Loaded(object sender, RoutedEventArgs e)
        {
            // The container is looked up after the selection is reset to the first item, so focus
            // goes to that item's container, if any.
            if (orgListView.Items.Count > 0)
            {
                orgListView.SelectedIndex = 0;
            }
            ListViewItem item =
                orgListView.ItemContainerGenerator.ContainerFromItem(orgListView.SelectedItem) as ListViewItem;

            // Focus the selected ListViewItem.
            if (item != null)
            {
                item.Focus();
            }
        }

        private async void UserControl_LayoutUpdated(object sender, System.EventArgs e)
        {
            // Layout passes are frequent. The empty-box check keeps typed text from being
            // overwritten, but a box the user clears is refilled on the next pass while a code is
            // stored.
            if ((AuthenticationViewModel)DataContext != null && string.IsNullOrEmpty(txtAuthenticationCode.Text) && !string.IsNullOrEmpty(GlobalVariables.UrlParameterAuthCode))
            {
                txtAuthenticationCode.Text= GlobalVariables.UrlParameterAuthCode;
            }
        }
        private void txtAuthenticationCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textEntered = txtAuthenticationCode.Text.Length;

            // Only lengths are compared, so with a stored six-character code any six characters
            // submit. The count check skips the very first text change, and when no code is stored
            // the null length never matches.
            if (textEntered == GlobalVariables.UrlParameterAuthCode?.Length
                && !String.IsNullOrEmpty(txtAuthenticationCode.Text) 
                && count != 0)
            {
                btnAuth.Command.Execute(btnAuth.CommandParameter);
            }

            count = 1;
        }
    }
}
