/*
 * Holds one project row for a list, copying the name, IDs and access flags from a
 * ProjectCompactItem3 and keeping the inherited Checked state in step with IsSelected.
 */
using Common.Controls;
using Field.Service;
using Xamarin.Forms;

namespace Field.ViewModels
{
	public class ProjectListItem : ListItem
	{
		public int SiteRightsID { get; set; }
		public bool IsInvitation { get; set; }
		public bool IsFreeBIM { get; set; }
		public bool Blocked { get; set; }
		private bool isSelected;
		/// <summary>
		/// Writes go through to Checked, but setting Checked directly leaves isSelected unchanged.
		/// </summary>
		public bool IsSelected { get { return isSelected; } set { isSelected = value; Checked = value; } }
		public bool IsOwnerPortalUser { get; set; }

		public ProjectListItem()
		{
		}

		/// <summary>
		/// Any invitation flag on the project is ignored; only the isInvitation argument decides
		/// IsInvitation.
		/// </summary>
		public ProjectListItem(ProjectCompactItem3 project, bool isInvitation = false)
		{
			Name = project.Name;
			ID = project.ID;
			SiteRightsID = project.SiteRightsID;
			IsInvitation = isInvitation;
			Blocked = project.Blocked;
			IsFreeBIM = project.HasModuleFreeBim;
			// isSelected is still false here, so Checked starts false until IsSelected is set
			// afterwards, for example in an object initializer.
			Checked = IsSelected;
			this.IsOwnerPortalUser = project.IsOwnerPortalUser;
		}
	}
}
