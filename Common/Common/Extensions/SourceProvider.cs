using System.Collections;
using Xamarin.Forms;

namespace Common.Extensions
{
	/// <summary>
	/// Fills a layout (such as a StackLayout) with one view per item of ItemsSource, made from
	/// ItemTemplate with the item as binding context; follows changes of an observable collection.
	/// </summary>
	public static class SourceProvider
	{
		public static readonly BindableProperty ItemsSourceProperty =
			BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(SourceProvider), null,
				propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemsSource(bindable, (IEnumerable)newValue));

		public static readonly BindableProperty ItemTemplateProperty =
			BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(SourceProvider), null,
				propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemTemplate(bindable, (DataTemplate)newValue));

		public static IEnumerable GetItemsSource(BindableObject layout) => (IEnumerable)layout.GetValue(ItemsSourceProperty);

		public static void SetItemsSource(BindableObject layout, IEnumerable value) => layout.SetValue(ItemsSourceProperty, value);

		public static DataTemplate GetItemTemplate(BindableObject layout) => (DataTemplate)layout.GetValue(ItemTemplateProperty);

		public static void SetItemTemplate(BindableObject layout, DataTemplate value) => layout.SetValue(ItemTemplateProperty, value);
	}
}
