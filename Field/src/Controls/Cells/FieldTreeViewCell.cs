/*
 * Holds a detail string, an accessory type and an enabled flag as two-way bindable properties,
 * plus an untyped NativeCell slot. It adds no visual content of its own, so other code must read
 * these values to render the row.
 */
using Common.Extensions;
using Common.Utilities;
using Xamarin.Forms;

namespace Field.Controls.Cells
{
	public class FieldTreeViewCell : ViewCell
	{
		public static readonly BindableProperty DetailProperty =
			BindableProperty.Create(nameof(Detail), typeof(string), typeof(FieldTreeViewCell), null,
				defaultBindingMode: BindingMode.TwoWay);

		public string Detail
		{
			get => (string) GetValue(DetailProperty);
			set => SetValue(DetailProperty, value);
		}

		public static readonly BindableProperty AccessoryProperty =
			BindableProperty.Create(nameof(Accessory), typeof(AccessoryType), typeof(FieldTreeViewCell), null,
				defaultBindingMode: BindingMode.TwoWay);

		public AccessoryType Accessory
		{
			get => (AccessoryType)GetValue(AccessoryProperty);
			set => SetValue(AccessoryProperty, value);
		}

		public static readonly BindableProperty IsEnabledProperty = 
			BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(FieldTreeViewCell), true, defaultBindingMode: BindingMode.TwoWay);

		public bool IsEnabled
		{
			get => (bool) GetValue(IsEnabledProperty);
			set => SetValue(IsEnabledProperty, value);
		}
		
		/// <summary>
		/// A plain public field rather than a bindable property, so assigning it raises no change
		/// notification and bindings cannot target it.
		/// </summary>
		public object NativeCell;

		public FieldTreeViewCell()
		{
		}
	}
}
