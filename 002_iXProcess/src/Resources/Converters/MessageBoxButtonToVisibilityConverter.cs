/*
 * Shows a button group only when the bound MessageBoxButton value matches the group name passed as
 * the converter parameter, such as "YesNo". Every other pairing returns Hidden, which keeps the
 * layout space rather than collapsing it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace iXProcess.Resources.Converters
{
    public class MessageBoxButtonToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the bound value is null or not a MessageBoxButton, and the
            // parameter must be non-null.
            MessageBoxButton button = (MessageBoxButton)value;
            string target = parameter.ToString();

            if (button == MessageBoxButton.OK && target == "OK")
                return Visibility.Visible;
            if (button == MessageBoxButton.OKCancel && target == "OKCancel")
                return Visibility.Visible;
            if (button == MessageBoxButton.YesNo && target == "YesNo")
                return Visibility.Visible;
            if (button == MessageBoxButton.YesNoCancel && target == "YesNoCancel")
                return Visibility.Visible;

            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
