// Stand-in server: the projects' file stores from the seed (folders of each area, files with their
// versions, distribution lists, version sets) and the files uploaded since, with their bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class Store
	{
		public SeedFileStore FileStore { get; set; } = new SeedFileStore();

		public readonly object FileStoreLock = new object();
	}

	public class SeedFileStore
	{
		public List<SeedFolder> Folders { get; set; } = new List<SeedFolder>();
		public List<SeedFile> Files { get; set; } = new List<SeedFile>();
		public List<SeedFileList> DistributionLists { get; set; } = new List<SeedFileList>();
		public List<SeedFileList> VersionSets { get; set; } = new List<SeedFileList>();

		/// <summary>
		/// The bytes of uploaded files by stored name; seeded files are read from files/ beside
		/// the server.
		/// </summary>
		public readonly Dictionary<string, byte[]> Uploaded = new Dictionary<string, byte[]>();

		/// <summary>
		/// The store's change log: one entry per upload, counted from the seed's LatestLogID.
		/// </summary>
		public int LatestLogID { get; set; }

		public byte[] Data(string name)
		{
			if (name == null || name.Contains('/') || name.Contains('\\') || name.Contains(".."))
				return null;
			if (Uploaded.TryGetValue(name, out var data))
				return data;
			var path = Path.Combine(AppContext.BaseDirectory, "files", name);
			return File.Exists(path) ? File.ReadAllBytes(path) : null;
		}

		/// <summary>
		/// The newest version of each file of the given area of a project.
		/// </summary>
		public IEnumerable<SeedFile> Latest(int projectID, APP_FileStoreFolderTypeEnum type) =>
			Files.Where(f => f.ProjectID == projectID && f.Type == type)
				.GroupBy(f => f.AssetMasterID)
				.Select(g => g.OrderByDescending(f => f.Version).First());
	}

	/// <summary>
	/// A folder of a project's Files, Published files or Shared files; the one without a parent is
	/// the area's root.
	/// </summary>
	public class SeedFolder
	{
		public int ID { get; set; }
		public int ProjectID { get; set; }
		public APP_FileStoreFolderTypeEnum Type { get; set; }
		public string Name { get; set; }
		public int? ParentID { get; set; }
		public bool CanRead { get; set; } = true;
		public bool CanWrite { get; set; }
	}

	/// <summary>
	/// One version (upload) of a file; the versions of a file share its AssetMasterID. Data names
	/// the bytes (a file under files/, or an upload).
	/// </summary>
	public class SeedFile
	{
		public int UploadID { get; set; }
		public int AssetMasterID { get; set; }
		public int ProjectID { get; set; }
		public APP_FileStoreFolderTypeEnum Type { get; set; }
		public int FolderID { get; set; }
		public string Filename { get; set; }
		public string Caption { get; set; }
		public string Description { get; set; }
		public int Version { get; set; }
		public DateTime Uploaded { get; set; }
		public string UploadedBy { get; set; }
		public string Data { get; set; }
		public int? DrawingID { get; set; }
		public long Size { get; set; }
		public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
	}

	/// <summary>
	/// A distribution list or a version set: chosen versions (uploads) of files.
	/// </summary>
	public class SeedFileList
	{
		public int ID { get; set; }
		public int ProjectID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public List<int> UploadIDs { get; set; } = new List<int>();
	}
}
