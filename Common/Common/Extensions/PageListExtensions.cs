using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Xamarin.Forms;

namespace Common.Extensions
{
	public static class PageListExtensions
	{
		/// <summary>
		/// Disposes the pages (DisposePage) and the pages inside them (navigation stacks, tabs),
		/// when they are taken out of the app for good.
		/// </summary>
		public static void DisposePages(this IEnumerable<Page> pages)
		{
			foreach (var page in pages.ToList())
			{
				switch (page)
				{
					case NavigationPage navigationPage:
						navigationPage.Navigation.NavigationStack.DisposePages();
						break;
					case TabbedPage tabbedPage:
						tabbedPage.Children.DisposePages();
						break;
					case ExtendedContentPage contentPage:
						contentPage.DisposePage();
						break;
					case ExtendedPopupPage popupPage:
						popupPage.DisposePage();
						break;
				}
			}
		}
	}
}
