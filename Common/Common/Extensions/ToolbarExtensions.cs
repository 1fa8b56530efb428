using System.Windows.Input;
using Common.Controls;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Extensions
{
	public static class ToolbarExtensions
	{
		/// <summary>
		/// A toolbar item that closes the page by the command: a cross icon, or with asText the
		/// word "Cancel"; placed first (left) when first is set.
		/// </summary>
		public static ExtendedToolbarItem CreateCloseButton(ICommand command, bool first = false, bool asText = false)
		{
			var item = new ExtendedToolbarItem
			{
				Text = asText ? L.T("Cancel") : L.T("Close"),
				Command = command,
				Order = ToolbarItemOrder.Primary,
				Priority = first ? -1 : 0
			};
			if (!asText)
				item.IconImageSource = "Close.png";
			return item;
		}
	}
}
