using Xamarin.Forms;

namespace Common.Extensions
{
	/// <summary>
	/// The colour an image (an icon) is drawn in; the platform's renderer applies it.
	/// </summary>
	public static class ImageExtensions
	{
		public static readonly BindableProperty TintColorProperty =
			BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(ImageExtensions), Color.Default);

		public static Color GetTintColor(BindableObject view) => (Color)view.GetValue(TintColorProperty);

		public static void SetTintColor(this BindableObject view, Color color) => view.SetValue(TintColorProperty, color);
	}
}
