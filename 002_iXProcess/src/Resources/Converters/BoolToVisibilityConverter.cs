/*
 * Turns a bound bool into a Visibility: true gives Visible, while false, null or any non-bool
 * value gives Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace iXProcess.Resources.Converters;

[ValueConversion(typeof(bool), typeof(Visibility))]
public class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The type test runs before the cast, so null or a non-bool value falls through to
        // Collapsed instead of throwing.
        if (value is bool && (bool)value)
        {
            return _onValue;
        }
        return _offValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    private static Visibility _offValue = Visibility.Collapsed;
    private static Visibility _onValue = Visibility.Visible;
}
