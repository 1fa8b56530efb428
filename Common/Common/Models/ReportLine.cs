using Xamarin.Forms;

namespace Common.Models
{
	/// <summary>
	/// A key and its value; a link line can be tapped.
	/// </summary>
	public class ReportLine
	{
		public string Key { get; set; }

		public string Value { get; set; }

		public bool IsLink { get; set; }

		public Color TextColor { get; set; } = Color.Default;

		/// <summary>
		/// A status dot shown before the value.
		/// </summary>
		public Color? CircleColor { get; set; }
	}
}
