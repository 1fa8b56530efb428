/*
 * Xamarin.Forms value converter that sizes a chat attachments grid row to its content when the
 * bound list has files and collapses the row otherwise. Binding is one-way only, because
 * converting back throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Field.Service;
using Xamarin.Forms;

namespace Field.Utilities
{
    public class ChatAttachmentsRowHeightConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws InvalidCastException if the bound value is not a List of
            // APP_ActivityFile. A null value passes the cast.
            var list = (List<APP_ActivityFile>) value;
            // A null or empty attachment list collapses the row to height 0.
            if (list != null && list.Count > 0)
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
