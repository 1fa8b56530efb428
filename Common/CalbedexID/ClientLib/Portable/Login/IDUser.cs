namespace CalbedexID.ClientLib.Portable.Login
{
	/// <summary>
	/// A user as the ID service knows it; Auth is what every later request carries.
	/// </summary>
	public class IDUser
	{
		public int UserID { get; set; }
		public string Guid { get; set; }
		public string EMail { get; set; }
		public string Name { get; set; }
		public string Auth { get; set; }
		public bool IsSuperAdmin { get; set; }
	}
}
