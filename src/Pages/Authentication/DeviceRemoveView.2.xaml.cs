/*
 * Code-behind that shows rect while a button holds focus, hides it when focus leaves, and focuses
 * btnYes on load.
 */
using System.Windows;
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Authentication;

public partial class DeviceRemoveView : UserControl
{
    public DeviceRemoveView()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Set here as well as in the focus handler, so rect is visible even if the Focus call
        // below does not succeed.
        rect.Visibility = Visibility.Visible;
        btnYes.Focus();
    }

    private void Button_GotFocus(object sender, RoutedEventArgs e)
    {
        rect.Visibility = Visibility.Visible;
    }

    private void Button_LostFocus(object sender, RoutedEventArgs e)
    {
        // Hidden still reserves rect's layout space, so the surrounding layout does not shift as
        // focus moves.
        rect.Visibility = Visibility.Hidden;
    }
}
