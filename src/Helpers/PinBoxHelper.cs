using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Solviren.App.Desktop.Helpers
{
    /// <summary>
    /// A PasswordBox value cannot be bound, so a page's PIN boxes are joined to its view model here:
    /// a box named txtpass1 shows the view model's Pass1, and a box tagged Pass1 writes it.
    /// </summary>
    public static class PinBoxHelper
    {
        public static void Follow(DependencyPropertyChangedEventArgs e, PropertyChangedEventHandler handler)
        {
            if (e.OldValue is INotifyPropertyChanged oldViewModel)
            {
                oldViewModel.PropertyChanged -= handler;
            }
            if (e.NewValue is INotifyPropertyChanged newViewModel)
            {
                newViewModel.PropertyChanged += handler;
            }
        }

        /// <summary>
        /// A digit the view model sets (a cleared or reset box) is copied to the box named after it.
        /// </summary>
        public static void CopyToBox(FrameworkElement view, object? viewModel, string? propertyName)
        {
            if (view.FindName("txt" + propertyName?.ToLowerInvariant()) is PasswordBox box)
            {
                var value = viewModel?.GetType().GetProperty(propertyName!)?.GetValue(viewModel) as string ?? string.Empty;
                if (box.Password != value)
                {
                    box.Password = value;
                }
            }
        }

        /// <summary>
        /// A digit typed in a box, masked or not, goes to the view model property named by the box's
        /// Tag and then to the command with that name. A change that came from the view model already
        /// matches it and is not sent back.
        /// </summary>
        public static void CopyFromBox(object box, object viewModel, ICommand command)
        {
            var name = (string)((FrameworkElement)box).Tag;
            var value = box is PasswordBox passwordBox ? passwordBox.Password : ((TextBox)box).Text;
            var property = viewModel.GetType().GetProperty(name)!;
            if ((property.GetValue(viewModel) as string ?? string.Empty) == value)
            {
                return;
            }
            property.SetValue(viewModel, value);
            command.Execute(name);
        }
    }
}
