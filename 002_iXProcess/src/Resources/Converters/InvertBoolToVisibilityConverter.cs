/*
 * Works as the reverse of the plain bool converter: true hides the element as Collapsed, while
 * false, null or a non-bool value shows it as Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace iXProcess.Resources.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class InvertBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a boolean true, including an unset binding, ends up Visible.
            if (value is bool && (bool)value)
            {
                return _offValue;
            }
            return _onValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static Visibility _offValue = Visibility.Collapsed;
        private static Visibility _onValue = Visibility.Visible;
    }

}
