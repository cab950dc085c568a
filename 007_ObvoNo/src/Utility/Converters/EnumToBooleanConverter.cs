/*
 * Binds an enum value to a bool, for example to drive a group of radio buttons from one enum
 * property.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ObvoNo.Utility.Converters
{
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Compares by text, so the parameter must spell the enum member's name; when both are
            // null the result is true.
            return value?.ToString() == parameter?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Only a true (checked) value maps back to the enum member. False returns
            // Binding.DoNothing, so the source keeps its current value.
            if (value is bool b && b)
            {
                return Enum.Parse(targetType, parameter.ToString());
            }
            return Binding.DoNothing;
        }
    }
}
