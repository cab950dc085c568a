/*
 * Converts text to an int for the target and turns it back into text.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ObvoNo.Utility.Converters
{
    internal class StringToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int returnValue = 0;
            bool res = int.TryParse((string)value, out returnValue);
            if(!res)
            {
                // DependencyProperty.UnsetValue makes the binding fall back to its fallback or
                // default value instead of showing 0 for text that does not parse.
                return DependencyProperty.UnsetValue;
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value throws here.
            return value.ToString();
        }
    }
}
