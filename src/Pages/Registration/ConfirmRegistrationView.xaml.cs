using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Registration
{
    public partial class ConfirmRegistrationView : UserControl
    {
        /// <summary>
        /// Builds six PIN boxes and six confirmation boxes from XAML.
        /// </summary>
        public ConfirmRegistrationView()
        {
            InitializeComponent();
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
        /// box) is copied here to the box named after it: Pass1 to txtpass1, Cpass1 to txtcpass1.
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
        /// box's Tag and then to PassCodeChanged with that name. A change that came from the view
        /// model already matches it and is not sent back.
        /// </summary>
        private void PinBox_Changed(object sender, RoutedEventArgs e)
        {
            if (DataContext is not ConfirmRegistrationViewModel viewModel)
            {
                return;
            }
            var name = (string)((FrameworkElement)sender).Tag;
            var value = sender is PasswordBox box ? box.Password : ((TextBox)sender).Text;
            var property = typeof(ConfirmRegistrationViewModel).GetProperty(name)!;
            if ((property.GetValue(viewModel) as string ?? string.Empty) == value)
            {
                return;
            }
            property.SetValue(viewModel, value);
            viewModel.PassCodeChanged.Execute(name);
        }
    }
}
