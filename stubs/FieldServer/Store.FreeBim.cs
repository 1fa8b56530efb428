// Stand-in server: FreeBIM's data: who administers each FreeBIM project and the module promotion
// from the seed, and the invitations, promotion (trial) requests and sign-ups the app sent.
using System;
using System.Collections.Generic;
using Field.Service;

namespace FieldServer
{
	public partial class Store
	{
		public SeedFreeBim FreeBim { get; set; } = new SeedFreeBim();

		/// <summary>
		/// The invitations sent with InviteFreeBimUser, in order.
		/// </summary>
		public readonly List<FreeBimInvitation> FreeBimInvitations = new List<FreeBimInvitation>();

		/// <summary>
		/// The promotion requests sent with SendFreeBimPromotionRequest, in order.
		/// </summary>
		public readonly List<FreeBimPromotionRequest> FreeBimPromotionRequests = new List<FreeBimPromotionRequest>();

		/// <summary>
		/// The forms the sign-up service took, in order: each field by its name.
		/// </summary>
		public readonly List<Dictionary<string, string>> FreeBimSignups = new List<Dictionary<string, string>>();

		public readonly object FreeBimLock = new object();
	}

	public class SeedFreeBim
	{
		public List<SeedFreeBimProject> Projects { get; set; } = new List<SeedFreeBimProject>();
		/// <summary>
		/// The features of the modules a FreeBIM user may upgrade to.
		/// </summary>
		public APP_FreeBimPromotion Promotion { get; set; }
	}

	/// <summary>
	/// A FreeBIM project's administrators; the first is the one responsible for the project.
	/// </summary>
	public class SeedFreeBimProject
	{
		public int ProjectID { get; set; }
		public List<int> AdminUserIDs { get; set; } = new List<int>();
	}

	public class FreeBimInvitation
	{
		public int ProjectID;
		public int InvitedByUserID;
		public string Email;
		public int UserID;
		public DateTime Sent;
	}

	public class FreeBimPromotionRequest
	{
		public int ProjectID;
		public int UserID;
		public APP_FreeBimPromotionRequest Request;
		public DateTime Sent;
	}
}
