using Xamarin.Forms;

namespace Common.Extensions
{
	/// <summary>
	/// Page settings that only the iOS renderer uses: the status bar style and the swipe to go back.
	/// </summary>
	public static class ContentPageExtensions
	{
		public enum StatusBarStyleiOSEnum
		{
			Default,
			LightContent,
			DarkContent
		}

		public static readonly BindableProperty IOSSwipeBackEnabledProperty =
			BindableProperty.CreateAttached("IOSSwipeBackEnabled", typeof(bool), typeof(ContentPageExtensions), true);

		public static readonly BindableProperty StatusBarStyleiOSProperty =
			BindableProperty.CreateAttached("StatusBarStyleiOS", typeof(StatusBarStyleiOSEnum), typeof(ContentPageExtensions), StatusBarStyleiOSEnum.Default);

		public static void SetStatusBarStyleiOS(this Page page, StatusBarStyleiOSEnum style)
		{
			page.SetValue(StatusBarStyleiOSProperty, style);
		}
	}
}
