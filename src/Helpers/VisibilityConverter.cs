/*
 * Converts a boolean to Visible or Hidden for WPF bindings and back, and an "Invert" parameter
 * flips the mapping in both directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Solviren.App.Desktop.Helpers
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as false, so it shows as Hidden unless inverted.
            var flag = false;

            if (value is bool)
                flag = (bool)value;

            // "Invert", in any letter case, flips the flag, as ConvertBack does.
            if (parameter != null && (parameter.ToString())?.Equals("Invert", StringComparison.OrdinalIgnoreCase) == true)
                flag = !flag;

            return flag ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden and Collapsed both give false, and a value that is not a Visibility throws on
            // the cast.
            var back = (Visibility)value == Visibility.Visible;

            if (parameter != null && (parameter.ToString())?.Equals("Invert", StringComparison.OrdinalIgnoreCase) == true)
                back = !back;

            return back;
        }
    }
}
