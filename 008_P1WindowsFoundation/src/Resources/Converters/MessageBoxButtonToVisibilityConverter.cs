/*
 * Shows an element only when the bound MessageBoxButton value equals the button set named by the
 * converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace P1WindowsFoundation.Resources.Converters;

public class MessageBoxButtonToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The bound value must be a MessageBoxButton and the parameter must be non-null. The
        // parameter text is compared case-sensitively with the enum member name, so "OKCancel"
        // matches but "okcancel" does not.
        MessageBoxButton messageBoxButton = (MessageBoxButton)value; ;
        String parameterString = parameter.ToString();

        if (messageBoxButton == MessageBoxButton.OK && parameterString == "OK")
        {
            return Visibility.Visible;
        }

        if (messageBoxButton == MessageBoxButton.OKCancel && parameterString == "OKCancel")
        {
            return Visibility.Visible;
        }

        if (messageBoxButton == MessageBoxButton.YesNo && parameterString == "YesNo")
        {
            return Visibility.Visible;
        }

        if (messageBoxButton == MessageBoxButton.YesNoCancel && parameterString == "YesNoCancel")
        {
            return Visibility.Visible;
        }

        // Any mismatch, including an unrecognised parameter string, collapses the element so it
        // takes no layout space.
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
