using System;
using System.Globalization;
using Xamarin.Forms;

namespace Common.Utilities
{
	/// <summary>
	/// Translates the ConverterParameter (or, without one, the bound text) for XAML.
	/// </summary>
	public class LanguageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var text = parameter as string ?? value as string;
			return text == null ? null : L.T(text);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
