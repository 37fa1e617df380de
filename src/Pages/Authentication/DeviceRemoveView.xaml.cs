using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Authentication;

/// <summary>
/// Interaction logic for DeviceRemoveView
/// </summary>
public partial class DeviceRemoveView : UserControl
{
    /// <summary>
    /// The suppression covers InitializeComponent being called from the constructor.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public DeviceRemoveView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loaded event for the View
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DeviceRemoveView_OnLoaded(object sender, RoutedEventArgs e)
    {
        // The rectangle marks Yes as the active choice and is shown on load as well as in
        // GotFocus.
        rect.Visibility = Visibility.Visible;
        btnYes.Focus();
    }

    /// <summary>
    /// Yes button got focus
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnAccept_OnGotFocus(object sender, RoutedEventArgs e)
    {
        rect.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Yes button lost focus
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnAccept_OnLostFocus(object sender, RoutedEventArgs e)
    {
        // Collapsed rather than Hidden, so the rectangle takes no layout space while Yes lacks
        // focus.
        rect.Visibility = Visibility.Collapsed;
    }
}
