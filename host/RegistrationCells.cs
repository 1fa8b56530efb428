// Stand-in for the phone's renderer of the registration rows (RegistrationItemCell): the row's
// title, an entry for a text or number answer, a button per option of a segmented answer and a
// date entry, wired to the row's entry as the native row is.
using System;
using System.Globalization;
using Field.Controls.Form;
using Xamarin.Forms;

namespace FieldHost
{
	static class RegistrationCells
	{
		/// <summary>
		/// Gives a registration row that has no view one built from its entry; other cells are left as they are.
		/// </summary>
		public static void Dress(Cell cell)
		{
			if (!(cell is RegistrationItemCell row) || row.View != null || row.Entry == null)
				return;
			var entry = row.Entry;
			var data = entry.Value;
			var layout = new StackLayout();
			var label = entry.Label + (entry.IsRequired ? " *" : "");
			layout.Children.Add(new Label { Text = label });
			if (data == null)
			{
				row.View = layout;
				return;
			}
			if (data.ShowSegmentedControl)
			{
				foreach (var option in data.ListOptions)
				{
					var button = new Button { Text = (option.Text ?? option.ID) + (data.Value == option.Text ? " (chosen)" : ""), IsEnabled = !entry.IsReadOnly };
					button.Clicked += (s, e) => entry.SegmentedControlValueChanged?.Invoke(option);
					layout.Children.Add(button);
				}
			}
			else if (data.Type == RegistrationItemData.ValueType.Date || data.Type == RegistrationItemData.ValueType.DateTime)
			{
				var date = new Entry { Placeholder = entry.Label, Text = data.DateValue?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "", IsReadOnly = entry.IsReadOnly };
				date.TextChanged += (s, e) =>
				{
					if (DateTime.TryParse(e.NewTextValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
						entry.DateChanged?.Invoke(value);
				};
				layout.Children.Add(date);
			}
			else if (data.Type == RegistrationItemData.ValueType.Text || data.Type == RegistrationItemData.ValueType.Integer || data.Type == RegistrationItemData.ValueType.Float)
			{
				var text = new Entry { Placeholder = entry.Label, Text = data.Value ?? "", IsReadOnly = entry.IsReadOnly };
				text.TextChanged += (s, e) => entry.OnTextChanged(new RegistrationItemTextData { NewTextValue = e.NewTextValue, TextIsCompleted = true });
				layout.Children.Add(text);
			}
			else if (!string.IsNullOrEmpty(data.Value))
			{
				layout.Children.Add(new Label { Text = data.Value });
			}
			row.View = layout;
		}
	}
}
