/*
 * Both labels bind with this control as source, so they follow Title and Fraction without any
 * BindingContext. The tap recognizer on the whole view reports taps on any part of the row.
 */
using System;
using Xamarin.Forms;

namespace Field.Controls
{
	/// <summary>
	/// A control plan item row on the activity page: its name and how much of it is done; a tap
	/// raises ItemSelected.
	/// </summary>
	public class ActivityOverviewControlPlanItem : ContentView
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ActivityOverviewControlPlanItem));
		public static readonly BindableProperty FractionProperty = BindableProperty.Create(nameof(Fraction), typeof(double?), typeof(ActivityOverviewControlPlanItem));

		public event EventHandler ItemSelected;

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public double? Fraction { get => (double?)GetValue(FractionProperty); set => SetValue(FractionProperty, value); }

		public ActivityOverviewControlPlanItem()
		{
			// FillAndExpand lets the title take the spare width and pushes the percentage to the
			// right end.
			var title = new Label { HorizontalOptions = LayoutOptions.FillAndExpand };
			title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
			var fraction = new Label();
			// P0 formats the fraction as a whole percentage in the current culture's style, so
			// 0.456 shows as 46 percent.
			fraction.SetBinding(Label.TextProperty, new Binding(nameof(Fraction), source: this, stringFormat: "{0:P0}"));
			Content = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15, 8), Children = { title, fraction } };
			var tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) => ItemSelected?.Invoke(this, EventArgs.Empty);
			GestureRecognizers.Add(tap);
		}
	}
}
