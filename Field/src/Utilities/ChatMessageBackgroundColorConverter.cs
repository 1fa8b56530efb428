/*
 * Picks a chat bubble background from a bool flag and the converter parameter, and value must be a
 * bool. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using Common.Utilities;
using Xamarin.Forms;

namespace Field.Utilities
{
    public class ChatMessageBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parameterString = (string) parameter;
            var isInternal = (bool) value;

            // Any parameter other than IncomingMessage, including null, takes the outgoing branch.
            // Internal messages get the same colour on both sides.
            if (parameterString == "IncomingMessage")
            {
                return isInternal ? Color.FromHex("ffe4e4") : Color.FromHex("#e8e8e8");
            }

            return isInternal ? Color.FromHex("ffe4e4") : CalbedexUtil.CalbedexGreenColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
