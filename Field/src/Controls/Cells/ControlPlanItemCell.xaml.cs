/*
 * Renders a list row with a text label, an optional donut chart showing completion and an optional
 * accessory image, and reports taps through ItemSelected. Bindings set the bindable properties,
 * and OnPropertyChanged copies each handled change into the named XAML children, so the visuals
 * follow property updates as they happen. UpdateAccessoryImage rebuilds the accessory from Checked
 * and Navigate together, so a change to either flag reruns the same decision. A tap on the root
 * view hands the current BindingContext to subscribers, which lets a list page learn which item
 * was picked.
 */
using System;
using Common.Extensions;
using Common.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ControlPlanItemCell : ViewCell
	{
		

		/// <summary>
		/// Raised on tap with the tapped view as sender and the cell's BindingContext as the
		/// argument, so it carries whatever item the row is bound to at that moment.
		/// </summary>
		public event EventHandler<object> ItemSelected;

		public static readonly BindableProperty CheckedProperty =
			BindableProperty.Create(nameof(Checked), typeof(bool), typeof(ControlPlanItemCell), default(bool), 
				defaultBindingMode: BindingMode.TwoWay);

		public bool Checked
		{
			get => (bool)GetValue(CheckedProperty);
			set => SetValue(CheckedProperty, value);
		}

		public static readonly BindableProperty NavigateProperty =
			BindableProperty.Create(nameof(Navigate), typeof(bool), typeof(ControlPlanItemCell), default(bool),
				defaultBindingMode: BindingMode.TwoWay);

		public bool Navigate
		{
			get => (bool)GetValue(NavigateProperty);
			set => SetValue(NavigateProperty, value);
		}

		public static readonly BindableProperty IconTintProperty =
			BindableProperty.Create(nameof(IconTint), typeof(Color), typeof(ControlPlanItemCell), Color.Default, defaultBindingMode: BindingMode.TwoWay);

		public Color IconTint
		{
			get => (Color)GetValue(IconTintProperty);
			set => SetValue(IconTintProperty, value);
		}

		public static readonly BindableProperty FontAttributeProperty =
			BindableProperty.Create(nameof(FontAttribute), typeof(FontAttributes), typeof(ControlPlanItemCell), FontAttributes.None, defaultBindingMode: BindingMode.TwoWay);

		public FontAttributes FontAttribute
		{
			get => (FontAttributes)GetValue(FontAttributeProperty);
			set => SetValue(FontAttributeProperty, value);
		}

		public static readonly BindableProperty IsEnabledProperty = 
			BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(ControlPlanItemCell), true, defaultBindingMode: BindingMode.TwoWay);

		public bool IsEnabled
		{
			get => (bool) GetValue(IsEnabledProperty);
			set => SetValue(IsEnabledProperty, value);
		}

		public static readonly BindableProperty LabelProperty =
			BindableProperty.Create(nameof(Label), typeof(string), typeof(ControlPlanItemCell), default(string), 
				defaultBindingMode: BindingMode.TwoWay);

		public string Label
		{
			get => (string) GetValue(LabelProperty);
			set => SetValue(LabelProperty, value);
		}

		public static readonly BindableProperty PercentCompletedProperty =
			BindableProperty.Create(nameof(PercentCompleted), typeof(double), typeof(ControlPlanItemCell), default(double), defaultBindingMode: BindingMode.TwoWay);

		public double PercentCompleted
		{
			get => (double) GetValue(PercentCompletedProperty);
			set => SetValue(PercentCompletedProperty, value);
		}

		public static readonly BindableProperty ShowDonutProperty =
			BindableProperty.Create(nameof(ShowDonut), typeof(bool), typeof(ControlPlanItemCell), default(bool), defaultBindingMode: BindingMode.TwoWay);

		public bool ShowDonut
		{
			get => (bool)GetValue(ShowDonutProperty);
			set => SetValue(ShowDonutProperty, value);
		}
		
		
		/// <summary>
		/// The lambda reads BindingContext when the tap happens, not when the cell is built, so the
		/// event carries the item that is bound at tap time.
		/// </summary>
		public ControlPlanItemCell()
		{
			InitializeComponent();

			ControlPlanItem.AddClickGesture(view => 
				ItemSelected?.Invoke(view, BindingContext), null, false, CalbedexUtil.ListSelectionBackgroundColor);
		}

		/// <summary>
		/// The base call raises PropertyChanged for listeners first, and the switch then pushes the
		/// new value into the matching child view.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			switch (propertyName)
			{
				case nameof(Label):
					TextLabel.Text = Label;
					break;
				case nameof(Checked):
				// Both flags share one handler because the choice of image depends on both of
				// them.
				case nameof(Navigate):
					UpdateAccessoryImage();
					break;
				case nameof(ShowDonut):
					DonutChart.IsVisible = ShowDonut;
					
					// Collapsing the column to zero width when the chart is hidden gives its space
					// back to the rest of the row instead of leaving an empty gap.
					ChartColumn.Width = ShowDonut ? GridLength.Auto : 0;
					break;
				case nameof(PercentCompleted):
					DonutChart.Fraction = PercentCompleted;
					break;
			}
		}

		private void UpdateAccessoryImage()
		{
			// With neither flag set, the column collapses and the image hides, so the row reserves
			// no space for it.
			if (!Navigate && !Checked)
			{
				AccessoryColumn.Width = 0;
				AccessoryImage.IsVisible = false;
				return;
			}

			var checkmarkSize = 20;
			var disclosureSize = 12;
			var androidSize = 24;
			
			var isAndroid = Device.RuntimePlatform == Device.Android;

			// Checked takes precedence over Navigate: with both true the checkmark size of 20 is
			// used, and with only Navigate the arrow size of 12.
			var imageSize = Checked ? checkmarkSize : disclosureSize;

			if (Checked)
			{
				// Android uses its own checkmark asset with no tint, while other platforms get the
				// native checkmark tinted green.
				if (isAndroid)
					AccessoryImage.Source = "Checkmark.png";
				else
				{
					AccessoryImage.Source = "NativeCheckmark.png";
					AccessoryImage.SetTintColor(CalbedexUtil.CalbedexGreenColor);
				}
			}
			else
			{
				AccessoryImage.Source = "DisclosureArrow.png";
			}

			AccessoryColumn.Width = GridLength.Auto;
			// On Android every accessory is 24; elsewhere imageSize applies, for example 20 for a
			// checkmark.
			AccessoryImage.HeightRequest = AccessoryImage.WidthRequest = isAndroid ? androidSize : imageSize;
			AccessoryImage.IsVisible = true;
			AccessoryImage.Margin = new Thickness(15, 0);
		}
	}
}
