using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Common.Utilities
{
	/// <summary>
	/// The path of pages the user went through to the page shown, kept for error reports.
	/// </summary>
	public static class BreadcrumbUtilities
	{
		/// <summary>E.g. "ModulesTabbedPage > TasksPage > ReportPage (Task 12)".</summary>
		public static string Breadcrumb { get; private set; }

		/// <summary>
		/// Reads the path again from the pages now open.
		/// </summary>
		public static void UpdateBreadcrumb()
		{
			var names = new List<string>();
			var main = Application.Current?.MainPage;
			if (main != null)
			{
				AddPath(main, names);
				foreach (var modal in main.Navigation.ModalStack)
					AddPath(modal, names);
			}
			Breadcrumb = string.Join(" > ", names);
		}

		static void AddPath(Page page, List<string> names)
		{
			switch (page)
			{
				case NavigationPage navigationPage:
					foreach (var child in navigationPage.Navigation.NavigationStack)
						AddPath(child, names);
					break;
				case TabbedPage tabbedPage:
					names.Add(Name(tabbedPage));
					if (tabbedPage.CurrentPage != null)
						AddPath(tabbedPage.CurrentPage, names);
					break;
				case FlyoutPage flyoutPage:
					if (flyoutPage.Detail != null)
						AddPath(flyoutPage.Detail, names);
					break;
				default:
					if (page != null)
						names.Add(Name(page));
					break;
			}
		}

		static string Name(Page page) =>
			string.IsNullOrWhiteSpace(page.Title) ? page.GetType().Name : page.GetType().Name + " (" + page.Title + ")";
	}
}
