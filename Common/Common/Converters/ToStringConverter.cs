using System;
using System.Globalization;
using Xamarin.Forms;

namespace Common.Converters
{
    /// <summary>
    /// Shows any value as text; a parameter is used as format string, e.g. "{0:F0}".
    /// </summary>
    public class ToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            if (parameter is string format && !string.IsNullOrEmpty(format))
                return string.Format(culture, format.Contains("{") ? format : "{0:" + format + "}", value);
            return System.Convert.ToString(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
