using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.Extensions
{
	public static class NavigationExtensions
	{
		/// <summary>
		/// Puts newPage where oldPage is in the navigation stack and removes oldPage, without an
		/// animation back.
		/// </summary>
		public static async Task ReplacePage(this INavigation navigation, Page oldPage, Page newPage)
		{
			if (!navigation.NavigationStack.Contains(oldPage))
			{
				await navigation.PushAsync(newPage);
				return;
			}
			navigation.InsertPageBefore(newPage, oldPage);
			if (navigation.NavigationStack.LastOrDefault() == oldPage)
				await navigation.PopAsync(false);
			else
				navigation.RemovePage(oldPage);
		}
	}
}
