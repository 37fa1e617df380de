/*
 * Base view model for passcode screens with two sets of six entry fields. It holds a bindable
 * enabled flag for each field and an image source string, all set through the inherited
 * SetProperty. Static helpers move keyboard focus to the previous or next element in tab order.
 */
using System.Windows;
using System.Windows.Input;

namespace Solviren.App.Desktop.ViewModels;

public class PasscodeViewModelBase : ViewModelBase
{
    /// <summary>
    /// Only the first field of each set starts enabled, so input begins at field 1. All other flags
    /// start false.
    /// </summary>
    private bool _isEnabledPass1 = true;
    private bool _isEnabledPass2;
    private bool _isEnabledPass3;
    private bool _isEnabledPass4;
    private bool _isEnabledPass5;
    private bool _isEnabledPass6;

    private bool _isEnabledCPass1 = true;
    private bool _isEnabledCPass2;
    private bool _isEnabledCPass3;
    private bool _isEnabledCPass4;
    private bool _isEnabledCPass5;
    private bool _isEnabledCPass6;

    private string? _showPasswordImageSource;

    /// <summary>
    /// Acts on whatever currently has keyboard focus. If nothing is focused, or the focused element
    /// is not a UIElement, the null-conditional makes this do nothing.
    /// </summary>
    protected static void LeftKeyPressed()
    {
        (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
    }

    protected static void RightKeyPressed()
    {
        (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
    }

    /// <summary>
    /// With canMove false this returns at once. Otherwise it acts like RightKeyPressed, so callers
    /// can advance focus only after a valid entry.
    /// </summary>
    protected static void MoveToNextControl(bool canMove)
    {
        if (!canMove) return;
        (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
    }

    /// <summary>
    /// The six IsEnabledPass properties mirror the six backing fields one to one.
    /// </summary>
    public bool IsEnabledPass1 { get => _isEnabledPass1; set => SetProperty(ref _isEnabledPass1, value); }
    public bool IsEnabledPass2 { get => _isEnabledPass2; set => SetProperty(ref _isEnabledPass2, value); }
    public bool IsEnabledPass3 { get => _isEnabledPass3; set => SetProperty(ref _isEnabledPass3, value); }
    public bool IsEnabledPass4 { get => _isEnabledPass4; set => SetProperty(ref _isEnabledPass4, value); }
    public bool IsEnabledPass5 { get => _isEnabledPass5; set => SetProperty(ref _isEnabledPass5, value); }
    public bool IsEnabledPass6 { get => _isEnabledPass6; set => SetProperty(ref _isEnabledPass6, value); }

    /// <summary>
    /// The CPass set is a second, independent row of six flags handled the same way.
    /// </summary>
    public bool IsEnabledCPass1 { get => _isEnabledCPass1; set => SetProperty(ref _isEnabledCPass1, value); }
    public bool IsEnabledCPass2 { get => _isEnabledCPass2; set => SetProperty(ref _isEnabledCPass2, value); }
    public bool IsEnabledCPass3 { get => _isEnabledCPass3; set => SetProperty(ref _isEnabledCPass3, value); }
    public bool IsEnabledCPass4 { get => _isEnabledCPass4; set => SetProperty(ref _isEnabledCPass4, value); }
    public bool IsEnabledCPass5 { get => _isEnabledCPass5; set => SetProperty(ref _isEnabledCPass5, value); }
    public bool IsEnabledCPass6 { get => _isEnabledCPass6; set => SetProperty(ref _isEnabledCPass6, value); }

    /// <summary>
    /// The public name differs from its backing field _showPasswordImageSource, so bindings must
    /// use ShowPcodeImageSource.
    /// </summary>
    public string? ShowPcodeImageSource { get => _showPasswordImageSource; set => SetProperty(ref _showPasswordImageSource, value); }
}
