/*
 * Binding converter that turns a boolean into one of two grid lengths. The on and off lengths are
 * set as strings and parsed by a shared GridLengthConverter when they are assigned, so Convert
 * only picks a cached value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace P1WindowsFoundation.Resources.Converters;

[ValueConversion(typeof(bool), typeof(GridLength))]
public class BoolToHeightConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only a boxed true selects the on length; false, null or any non-boolean value gives the
        // off length.
        if (value is bool and true)
        {
            return _onGridLength;
        }
        else
        {
            return _offGridLength;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    public string OffValueString
    {
        get
        {
            return _offLength;
        }
        set
        {
            _offLength = value;
            _offGridLength =
                (GridLength)_converter.ConvertFromString(_offLength);
        }
    }

    public string OnValueString
    {
        get
        {
            return _onLength;
        }
        set
        {
            _onLength = value;
            _onGridLength =
                (GridLength)_converter.ConvertFromString(_onLength);
        }
    }

    /// <summary>
    /// Both lengths stay at zero until their string properties are set.
    /// </summary>
    private GridLength _offGridLength = new(0);
    private GridLength _onGridLength = new(0);
    private string _offLength = "0";
    private string _onLength = "0";
    static GridLengthConverter _converter = new();
}
