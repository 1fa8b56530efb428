/*
 * Maps a bool flag on an outgoing chat message to its text colour: dim gray when true and white
 * otherwise. Value must be a bool.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Field.Utilities
{
    public class OutgoingChatMessageTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isInternal = (bool) value;

            return isInternal ? Color.DimGray : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
