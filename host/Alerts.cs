/*
 * Stands in for the platform's dialogs on a host. It receives the alert, action sheet and prompt
 * requests that pages send through MessagingCenter, as well as alerts shown directly with Show,
 * and keeps them all in one list whose last entry is the one on top. Each button holds a callback
 * that answers the waiting caller, which for pages completes the task they await. Print writes the
 * open dialogs as text, Type fills the top prompt's entry, and Tap presses a button on the top
 * dialog and removes that dialog. Requests sent before Install runs are not caught.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FieldHost
{
	/// <summary>
	/// The phone's dialogs on the host's screen: alerts, action sheets and prompts that pages ask
	/// for (the messages Xamarin.Forms sends to the platform) and the device service's alerts. The
	/// newest one is on top; tapping one of its buttons closes it with that answer.
	/// </summary>
	public static class Alerts
	{
		class Alert
		{
			public string Title;
			public string Message;
			public string Placeholder;
			public string Text;
			/// <summary>
			/// Each button pairs its text with the answer it gives; the callback receives the alert
			/// so a prompt can read the text typed so far.
			/// </summary>
			public List<(string Text, Action<Alert> Chosen)> Buttons = new List<(string, Action<Alert>)>();
		}

		static readonly List<Alert> Open = new List<Alert>();

		// MessagingCenter holds its subscribers weakly: the subscriber lives as long as the app.
		static readonly object owner = new object();

		public static void Install()
		{
			MessagingCenter.Subscribe<Page, AlertArguments>(owner, Page.AlertSignalName, (page, args) =>
			{
				var alert = new Alert { Title = args.Title, Message = args.Message };
				if (args.Accept != null)
					alert.Buttons.Add((args.Accept, a => args.SetResult(true)));
				alert.Buttons.Add((args.Cancel, a => args.SetResult(false)));
				Open.Add(alert);
			});
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(owner, Page.ActionSheetSignalName, (page, args) =>
			{
				var alert = new Alert { Title = args.Title };
				// The buttons are ordered destruction, the other buttons, then cancel, with
				// missing ones dropped; each button answers with its own text.
				foreach (var button in new[] { args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Cancel }).Where(b => b != null))
					alert.Buttons.Add((button, a => args.SetResult(button)));
				Open.Add(alert);
			});
			MessagingCenter.Subscribe<Page, PromptArguments>(owner, Page.PromptSignalName, (page, args) =>
			{
				// An empty placeholder becomes "Answer", so Type and HasEntry always have a name
				// to match.
				var alert = new Alert { Title = args.Title, Message = args.Message, Placeholder = string.IsNullOrEmpty(args.Placeholder) ? "Answer" : args.Placeholder, Text = args.InitialValue };
				// Text is read when the button is tapped, so a value set by Type is what the
				// prompt returns.
				alert.Buttons.Add((args.Accept, a => args.SetResult(a.Text)));
				alert.Buttons.Add((args.Cancel, a => args.SetResult(null)));
				Open.Add(alert);
			});
		}

		public static void Show(string title, string message, params (string Text, Action Chosen)[] buttons)
		{
			var alert = new Alert { Title = title, Message = message };
			foreach (var button in buttons)
				alert.Buttons.Add((button.Text, a => button.Chosen?.Invoke()));
			Open.Add(alert);
		}

		public static void Print(StringBuilder text)
		{
			foreach (var alert in Open)
			{
				text.AppendLine("-- alert " + alert.Title);
				if (!string.IsNullOrWhiteSpace(alert.Message))
					text.AppendLine(alert.Message.Trim());
				if (alert.Placeholder != null)
					text.AppendLine($"entry [{alert.Placeholder}]: {alert.Text}");
				foreach (var button in alert.Buttons)
					text.AppendLine("button: " + button.Text);
			}
		}

		public static bool Tap(Func<string, bool> matches)
		{
			// Only the newest alert can be tapped, as on screen.
			var alert = Open.LastOrDefault();
			if (alert == null)
				return false;
			var button = alert.Buttons.FirstOrDefault(b => matches(b.Text));
			// FirstOrDefault on a list of tuples returns a tuple of nulls when nothing matches,
			// which is why Text is tested.
			if (button.Text == null)
				return false;
			// The alert is removed before its callback runs, so any dialog the callback opens
			// lands on top of the rest.
			Open.Remove(alert);
			button.Chosen(alert);
			return true;
		}

		public static bool Type(string field, string value)
		{
			var alert = Open.LastOrDefault();
			if (!HasEntry(field))
				return false;
			alert.Text = value;
			return true;
		}

		public static bool Any => Open.Count > 0;

		/// <summary>
		/// Compares case-insensitively against the top alert's placeholder; alerts without an entry
		/// have a null placeholder.
		/// </summary>
		public static bool HasEntry(string field) => string.Equals(Open.LastOrDefault()?.Placeholder, field, StringComparison.OrdinalIgnoreCase);
	}
}
