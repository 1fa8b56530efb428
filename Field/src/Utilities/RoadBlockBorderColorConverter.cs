/*
 * Gives a roadblock a red border when the bound bool is true and a transparent one otherwise.
 * Value must be a bool.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Field.Utilities
{
    public class RoadBlockBorderColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var urgent = (bool) value;

            return urgent ? Color.Red : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
