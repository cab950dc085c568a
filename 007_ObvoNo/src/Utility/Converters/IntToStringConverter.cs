/*
 * Converts an int to text for display and parses the edited text back to an int.
 */
using System;
using System.Windows.Data;

namespace ObvoNo.Utility.Converters
{
    internal class IntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value throws here.
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int returnValue = 0;
            // The value is cast to string, and text that does not parse becomes 0 rather than a
            // validation error.
            bool res = int.TryParse((string)value, out returnValue);
            return res ? returnValue : 0;
        }
    }
}
