/*
 * Builds a grouped list of subordinates from which a responsible is picked. Subordinates are
 * grouped by their role's work package name, the groups are sorted by that name, and within each
 * group items are sorted by the Pad10 form of the role's display name. Each entry is a
 * ResponsibleItem that starts checked when it matches the current role and work description. Its
 * more button raises Dropdown_Clicked with that item. Search and ordering hooks feed the base
 * list's filtering, and GetSubordinateFormattedString separately builds a gray multi-line label
 * for one subordinate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Caching;
using Common.Controls;
using Common.Utilities;
using Field.Service;
using Common;
using Field.Caching;
using Field.Models;
using Field.ViewModels;
using Xamarin.Forms;
using Expression = System.Linq.Expressions.Expression;
using Field.Caching.Synchronization;
using BIMProxy;
using Common.ViewModels;
using Field.ViewModels.Popups;
using Common.DependencyServices;

namespace Field.ViewModels
{
	class SelectResponsibleViewModel : SelectItemViewModel
	{
		/// <summary>
		/// The item lambdas read this event when clicked rather than at construction, so handlers
		/// attached after the constructor still receive clicks.
		/// </summary>
		public event EventHandler<ResponsibleItem> Dropdown_Clicked;

		public SelectResponsibleViewModel(List<APP_Subordinate> subordinates, int currentResponsibleRoleID, int? currentWorkDescriptionID)
		{
			PageTitle = L.T("Select responsible");

			GroupItems = true;
			var groupedSubordinates = new ObservableCollection<ItemGroup>();
			// Groups come out in key order, so a group keyed "Electrical" is listed before one
			// keyed "HVAC".
			foreach (var project in subordinates.GroupBy(x => x.Role.WorkPackageName).OrderBy(x => x.Key))
			{
				var group = new ItemGroup { Name = project.Key };
				foreach (var subordinate in project.OrderBy(s => s.Role.DisplayName.Pad10()))
				{
				    // The cast back to ResponsibleItem holds because the handler is passed the
				    // very item it was attached to.
				    group.Add(new ResponsibleItem(subordinate, currentResponsibleRoleID, currentWorkDescriptionID, item => Dropdown_Clicked?.Invoke(this, (ResponsibleItem)item)));
				}

				groupedSubordinates.Add(group);
			}

			GroupedItems = groupedSubordinates;
		}

		protected override bool IncludeItem(string searchString, ListItem item)
		{
			// Items that are not ResponsibleItem contribute null for the work package name through
			// the null-conditional chain.
			return CalbedexUtil.ContainsWords(searchString, item.Name, item.VerticalDetail, (item as ResponsibleItem)?.Subordinate?.Role?.WorkPackageName);
		}

		protected override string GetOrderByString(ListItem item)
		{
			return item.Name;
		}
	}
    
	public class ResponsibleItem : ListItem
    {
	    public APP_Subordinate Subordinate { get; set; }
	    
		public ResponsibleItem(APP_Subordinate s, int currentResponsibleRoleID, int? currentWorkDescriptionID, Action<ListItem> detailsClickedHandler)
		{
			Subordinate = s;
			Name = s?.Role?.DisplayName;
			VerticalDetail = s?.Role?.DisplayDetail;
			// Both IDs must match. A null WorkDescriptionID matches only a null current ID, so
			// role 5 with no description is checked for (5, null) but not for (5, 3).
			Checked = s?.Role?.RoleID == currentResponsibleRoleID && s?.WorkDescriptionID == currentWorkDescriptionID;
			ShowMoreButton = true;
			MoreButtonClicked = detailsClickedHandler;
		}
        
		// Show name of profession and name of role.
		public static FormattedString GetSubordinateFormattedString(APP_Subordinate s)
		{
			var result = new FormattedString();
			var profession = s?.Role?.WorkPackageName;
			// The profession uses the Micro size and the name and detail use Small, so the first
			// line reads as a caption.
			if (!string.IsNullOrWhiteSpace(profession))
				result.Spans.Add(new Span
				{
					Text = profession,
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					ForegroundColor = Color.Gray
				});

			if (!string.IsNullOrWhiteSpace(s?.Role?.DisplayName))
				result.Spans.Add(new Span
				{
					Text = s.Role?.DisplayName,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					ForegroundColor = Color.Gray
				});

			if (!string.IsNullOrWhiteSpace(s?.Role?.DisplayDetail))
				result.Spans.Add(new Span
				{
					Text = s.Role?.DisplayDetail,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					ForegroundColor = Color.Gray
				});

			// Every span after the first gets a leading newline, so spans "A", "B", "C" become
			// "A", "\nB", "\nC" and show on three lines.
			for (var i = 0; i < result.Spans.Count; i++)
			{
				if (i > 0)
				{
					result.Spans[i].Text = "\n" + result.Spans[i].Text;
				}
			}
            
			return result;
		}
	}
}
