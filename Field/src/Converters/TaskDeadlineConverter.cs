/*
 * Turns a task's deadline text into a localized label for a Xamarin.Forms binding; the conversion
 * works in one direction only.
 */
using System;
using System.Globalization;
using Common.Utilities;
using Xamarin.Forms;

namespace Field.Converters
{
    public class TaskDeadlineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            string deadlineText = (string) value;
            // Null, blank or "-" text gives an empty string, so no label shows; "3 days" becomes
            // the translated "Deadline" plus ": 3 days".
            return !string.IsNullOrWhiteSpace(deadlineText) && !string.Equals(deadlineText, "-")
                ? $"{L.T("Deadline")}: {deadlineText}"
                : "";
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
