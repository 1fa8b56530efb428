// Stand-in server: the More tab's data: the projects' groups from the seed, the profile settings
// each user saved, and the diagnostic files the app sent.
using System.Collections.Generic;
using Field.Service;

namespace FieldServer
{
	public partial class Store
	{
		public List<SeedGroup> Groups { get; set; } = new List<SeedGroup>();

		/// <summary>
		/// The e-mail settings of the profile each user saved, by user ID; the rest of a saved
		/// profile is kept on the user itself.
		/// </summary>
		public readonly Dictionary<int, UserProfileData> ProfileSettings = new Dictionary<int, UserProfileData>();

		/// <summary>
		/// The diagnostic files sent with BackupFile2, by "folder/file name".
		/// </summary>
		public readonly Dictionary<string, byte[]> DiagnosticFiles = new Dictionary<string, byte[]>();

		public readonly object MoreLock = new object();
	}

	/// <summary>
	/// A group of a project: its members, and those who may add members to it.
	/// </summary>
	public class SeedGroup
	{
		public int ID { get; set; }
		public int ProjectID { get; set; }
		public string Name { get; set; }
		public List<int> UserIDs { get; set; } = new List<int>();
		public List<int> AdminUserIDs { get; set; } = new List<int>();
	}
}
