// Stand-in server: a user of the seed, with the password the ID part checks and the projects the
// user belongs to.
using System.Collections.Generic;

namespace FieldServer
{
	public class SeedUser
	{
		public int UserID { get; set; }
		public string Guid { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Company { get; set; }
		public string Phone { get; set; }
		public string Language { get; set; }
		public bool LanguagePerProject { get; set; }
		/// <summary>
		/// A standing auth, for an account that signs in without a password (the demo user).
		/// </summary>
		public string Auth { get; set; }
		public List<int> Projects { get; set; } = new List<int>();
		/// <summary>
		/// Projects the user is invited to and hasn't accepted or rejected yet.
		/// </summary>
		public List<int> Invitations { get; set; } = new List<int>();
		/// <summary>
		/// Projects of the user's that the user belongs to through the Owners Portal.
		/// </summary>
		public List<int> OwnerPortalProjects { get; set; } = new List<int>();
		/// <summary>
		/// The user's licence doesn't cover being added to a group: adding needs an extra licence.
		/// </summary>
		public bool NeedsExtraLicense { get; set; }
		/// <summary>
		/// Signs in as a super admin (the ID service says so).
		/// </summary>
		public bool IsSuperAdmin { get; set; }
	}
}
