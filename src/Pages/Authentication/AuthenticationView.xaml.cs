/*
 * Keeps the authentication code box in step with a code that arrives from outside the window. A
 * PipeServer callback stores each message in GlobalVariables.UrlParameterAuthCode. Layout updates
 * copy that value into an empty text box. Typing then runs the sign-in button's command once the
 * text is as long as the stored code.
 */
using Solviren.App.Desktop.Services;
using Solviren.App.Desktop.Services.Models;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Authentication
{
    /// <summary>
    /// Interaction logic for AuthenticationView.xaml
    /// </summary>
    public partial class AuthenticationView : UserControl
    {
        /// <summary>
        /// Starts at 0 so the first TextChanged event cannot run the command, then stays 1.
        /// </summary>
        int count;
        PipeServer _pipeServer;
        public AuthenticationView()
        {
            InitializeComponent();
            count = 0;
            _pipeServer = new PipeServer(message =>
            {
                // Store the received authentication code
                Dispatcher.Invoke(() =>
                {
                    GlobalVariables.UrlParameterAuthCode = message;
                });
            });

            // Listening runs on a thread-pool task so the constructor returns without waiting for
            // it.
            System.Threading.Tasks.Task.Run(() => StartServerAsync());
        }
        private void orgListView_Loaded(object sender, RoutedEventArgs e)
        {
            if (orgListView.Items.Count > 0)
            {
                orgListView.SelectedIndex = 0;
            }
            // The container may not be generated yet, in which case the cast yields null and
            // nothing gets focus.
            var item = orgListView.ItemContainerGenerator.ContainerFromItem(orgListView.SelectedItem) as ListViewItem;
            if (item != null)
            {
                item.Focus();
            }

        }
        private async void AuthenticationView_LayoutUpdated(object? sender, EventArgs e)
        {
            try
            {
                // Doesn't work on Loaded , So i use it like this.
                //by default we are gettting data that needs to show
                if (this.DataContext is AuthenticationViewModel)
                {
                    if (string.IsNullOrEmpty(txtAuthenticationCode.Text) && !string.IsNullOrEmpty(GlobalVariables.UrlParameterAuthCode))
                    {
                        txtAuthenticationCode.Text = GlobalVariables.UrlParameterAuthCode;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        private void txtAuthenticationCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            var codeLength = txtAuthenticationCode.Text.Length;
            // Only the length is compared, not the content. With a stored code of 6 characters,
            // the command fires as soon as the box holds any 6 characters.
            if (codeLength == GlobalVariables.UrlParameterAuthCode?.Length && !string.IsNullOrEmpty(txtAuthenticationCode.Text) && count!=0)
            {
                btnAuth.Command.Execute(btnAuth.CommandParameter);
            }
            count = 1;
        }
        private Task StartServerAsync()
        {
            return _pipeServer.StartListening();
        }
    }
}
