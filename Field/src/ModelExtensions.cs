using System.Text.RegularExpressions;

namespace Field
{
    /// <summary>
    /// Extensions on the app's models and their fields.
    /// </summary>
    public static class ModelExtensions
    {
        private static readonly Regex Digits = new Regex("[0-9]+", RegexOptions.Compiled);

        /// <summary>
        /// The text with every run of digits left-padded with zeros to 10 places, so that ordering
        /// by it sorts numbers by value: "Item 9" comes before "Item 10". Null gives "".
        /// </summary>
        public static string Pad10(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            return Digits.Replace(text, match => match.Value.PadLeft(10, '0'));
        }
    }
}
