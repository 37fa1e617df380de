/*
 * Starts a pipe listener on a background task when the view's grid loads, and stores each message
 * passed to the handler as the auth code in a global value, writing it on the UI thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Solviren.App.Desktop.CustomControl;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Pages.Login;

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


    private void HandleReceivedMessage(string message)
    {
        // The handler may be called from the listener's background task, so the write goes through
        // the dispatcher.
        Dispatcher.Invoke(new Action(() =>
        {
            GlobalVariables.UrlParameterAuthCode = message;
        }));
    }

    private void Grid_Loaded(object sender, RoutedEventArgs e)
    {
        _pipeServer = new PipeServer(HandleReceivedMessage);
        Task.Run(() => _pipeServer.StartListening());
    }
}
