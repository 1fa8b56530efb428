/*
 * The labels bind to the control's own Title and Comment with this view as source, so setting
 * either property updates the row without a BindingContext. The tap recognizer sits on the whole
 * view, padding included.
 */
using System;
using Xamarin.Forms;

namespace Field.Controls
{
	/// <summary>
	/// A roadblock row on the activity page: its title and comment; a tap raises ItemSelected.
	/// </summary>
	public class ActivityOverviewRoadblockItem : ContentView
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ActivityOverviewRoadblockItem));
		public static readonly BindableProperty CommentProperty = BindableProperty.Create(nameof(Comment), typeof(string), typeof(ActivityOverviewRoadblockItem));

		public event EventHandler ItemSelected;

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public string Comment { get => (string)GetValue(CommentProperty); set => SetValue(CommentProperty, value); }

		public ActivityOverviewRoadblockItem()
		{
			// Only the title is styled, bold and red; the comment label keeps the default look.
			var title = new Label { FontAttributes = FontAttributes.Bold, TextColor = Color.Red };
			title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
			var comment = new Label();
			comment.SetBinding(Label.TextProperty, new Binding(nameof(Comment), source: this));
			Content = new StackLayout { Padding = new Thickness(15, 8), Spacing = 2, Children = { title, comment } };
			var tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) => ItemSelected?.Invoke(this, EventArgs.Empty);
			GestureRecognizers.Add(tap);
		}
	}
}
