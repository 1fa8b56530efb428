/*
 * Sizes a grid row for a roadblock label from a nullable count.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Field.Utilities
{
    public class RoadblockLabelRowHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var number = (int?) value;
            // For example, 2 gives an auto-sized row, while 0, a negative count or null collapses
            // the row to zero height.
            if (number != null && number > 0)
            {
                return GridLength.Auto;
            }

            return new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
