/*
 * Shows an element only when the bound value is a string with at least one character; null, empty
 * and non-string values give Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace iXProcess.Resources.Converters;

[ValueConversion(typeof(string), typeof(Visibility))]
public class NonEmptyStringToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Whitespace-only text still has a length above zero, so a single space returns Visible.
        if (value is string && value.ToString().Length > 0)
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
