/*
 * Code-behind that links the registration confirmation control's pin boxes to its view model
 * through PinBoxHelper: data context changes, view model property changes and pin box changes are
 * each handed to a matching helper call.
 */
using Solviren.App.Desktop.Helpers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Solviren.App.Desktop.Pages.Registration
{
    public partial class ConfirmRegistrationView : UserControl
    {
        public ConfirmRegistrationView()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PinBoxHelper.Follow(e, ViewModel_PropertyChanged);
        }

        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            PinBoxHelper.CopyToBox(this, sender, e.PropertyName);
        }

        private void PinBox_Changed(object sender, RoutedEventArgs e)
        {
            // A pin box change is ignored while the data context is not a
            // ConfirmRegistrationViewModel, for example before one has been assigned.
            if (DataContext is ConfirmRegistrationViewModel viewModel)
            {
                PinBoxHelper.CopyFromBox(sender, viewModel, viewModel.PassCodeChanged);
            }
        }
    }
}
