using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.Extensions
{
	public static class VisualElementExtensions
	{
		/// <summary>
		/// Shows (fading in) or hides the element.
		/// </summary>
		public static readonly BindableProperty IsVisibleAnimatedProperty =
			BindableProperty.CreateAttached("IsVisibleAnimated", typeof(bool), typeof(VisualElementExtensions), true,
				propertyChanged: OnIsVisibleAnimatedChanged);

		public static bool GetIsVisibleAnimated(BindableObject view) => (bool)view.GetValue(IsVisibleAnimatedProperty);

		public static void SetIsVisibleAnimated(BindableObject view, bool value) => view.SetValue(IsVisibleAnimatedProperty, value);

		static async void OnIsVisibleAnimatedChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (!(bindable is VisualElement element))
				return;
			var visible = (bool)newValue;
			if (visible == element.IsVisible)
				return;
			if (visible)
			{
				element.Opacity = 0;
				element.IsVisible = true;
				await element.FadeToFixed(1);
			}
			else
			{
				await element.FadeToFixed(0);
				// Shown again while fading out: stay shown.
				if (!GetIsVisibleAnimated(element))
					element.IsVisible = false;
				element.Opacity = 1;
			}
		}

		/// <summary>
		/// Fades to the opacity and makes sure it ends there, also where the animation does not
		/// run to its end (e.g. the view is not on screen).
		/// </summary>
		public static async Task FadeToFixed(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
		{
			var fade = view.FadeTo(opacity, length, easing);
			await Task.WhenAny(fade, Task.Delay(TimeSpan.FromMilliseconds(length + 100)));
			view.AbortAnimation("FadeTo");
			view.Opacity = opacity;
		}

		/// <summary>
		/// Runs clicked when the view is tapped; with a backgroundColor the view shows it while
		/// tapped, with fade it dims for a moment.
		/// </summary>
		public static void AddClickGesture(this View view, Action<VisualElement> clicked, System.Windows.Input.ICommand command = null,
			bool fade = false, Color backgroundColor = default, Color normalBackgroundColor = default)
		{
			var tap = new TapGestureRecognizer();
			tap.Tapped += async (sender, e) =>
			{
				if (backgroundColor != default(Color))
				{
					var normal = normalBackgroundColor != default(Color) ? normalBackgroundColor : view.BackgroundColor;
					view.BackgroundColor = backgroundColor;
					Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
					{
						view.BackgroundColor = normal;
						return false;
					});
				}
				if (fade)
				{
					view.Opacity = 0.6;
					clicked?.Invoke(view);
					command?.Execute(view);
					await view.FadeToFixed(1, 150);
					return;
				}
				clicked?.Invoke(view);
				command?.Execute(view);
			};
			view.GestureRecognizers.Add(tap);
		}
	}
}
