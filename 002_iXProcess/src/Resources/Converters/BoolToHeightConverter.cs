/*
 * Picks one of two GridLength values from a bound bool, so a grid row can be sized by a flag. The
 * two lengths are set from XAML as strings through OffValueString and OnValueString, and both
 * start at zero height. Only a boxed true gives the on length. False, null or a non-bool gives the
 * off length.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace iXProcess.Resources.Converters
{
    [ValueConversion(typeof(bool), typeof(GridLength))]
    public class BoolToHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value)
                return _onGridLength;

            return _offGridLength;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        GridLength _offGridLength = new GridLength(0);
        GridLength _onGridLength = new GridLength(0);
        static GridLengthConverter _converter = new GridLengthConverter();
        string _offLength = "0";
        string _onLength = "0";

        public string OffValueString
        {
            get => _offLength;
            set
            {
                _offLength = value;
                // The string is parsed once here, so Convert only returns the stored struct.
                // "Auto" or "*" gives auto or star sizing, and a string that can't be parsed
                // throws when the property is set.
                _offGridLength = (GridLength)_converter.ConvertFromString(_offLength);
            }
        }

        public string OnValueString
        {
            get => _onLength;
            set
            {
                _onLength = value;
                _onGridLength = (GridLength)_converter.ConvertFromString(_onLength);
            }
        }

    }
}
