using System;

namespace Common.DependencyServices
{
	/// <summary>
	/// A button of an alert shown through IAppUtils.DisplayAlert; Action runs when it is tapped.
	/// </summary>
	public class AlertButton
	{
		public enum Type
		{
			Default,
			Primary,
			Confirm,
			Accept,
			Cancel,
			Destructive
		}

		public AlertButton(string text, Type type, Action action)
		{
			Text = text;
			ButtonType = type;
			Action = action;
		}

		public string Text { get; }

		public Type ButtonType { get; }

		public Action Action { get; }
	}
}
