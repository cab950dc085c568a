using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace iXProcess.Resources.Converters
{
    /// <summary>
    /// Places the n-th item of a list in a grid of k items a line: the item index is the bound
    /// value, k the converter parameter; the derived class picks the row or the column. Usable
    /// straight from XAML as a markup extension (one shared instance per derived type).
    /// </summary>
    public abstract class IndexToGridCoordinateConverter<T> : MarkupExtension, IValueConverter
        where T : IndexToGridCoordinateConverter<T>, new()
    {
        private static T _instance;

        protected abstract int Convert(int index, int k);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = System.Convert.ToInt32(value, culture);
            int k = System.Convert.ToInt32(parameter, culture);
            return Convert(index, k);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ??= new T();
        }
    }
}
