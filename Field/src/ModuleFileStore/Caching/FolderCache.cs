/*
 * Caches the folder tree for one folder type: it is fetched remotely with a log ID and saved as
 * SQLite rows tagged with that type. Navigation queries (children, ancestors, lookup by ID) scan
 * the in-memory Folders list, while text search queries the saved rows. The offline selection
 * turns each configured folder into itself plus all its descendants. It is built on first use and
 * cleared whenever Folders is replaced, so it is rebuilt against the current tree.
 * OfflineStatusResult and OfflineIcon only carry values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Field.Service;
using static Field.Services.WS;
using SQLite;

namespace Field.ModuleFileStore.Caching
{
	public class OfflineStatusResult
	{
		public string Text;
		public OfflineStatus Status;
		public OfflineIcon Icon;
	}

	public class OfflineIcon
	{
		public string Image = "";
		public bool IsBusy;

		public OfflineIcon(string image = "", bool busy = false)
		{
			Image = image;
			IsBusy = busy;
		}
	}

	class FolderCache : ProgramCacheBase
	{
		readonly object FolderLock = new object();

		public List<APP_FileStoreFolder> Folders;

		/// <summary>
		/// Sent with every remote request and replaced by the value in the response; Reset sets it
		/// back to 0.
		/// </summary>
		int LatestLogID;

		APP_FileStoreFolderTypeEnum Type;

		List<int> _SelectedFolderAndSubFolderIDs;
		public List<int> SelectedFolderAndSubFolderIDs
		{
			get
			{
				lock (FolderLock)
				{
					// Built once and kept until the setter receives null. A selected ID that is
					// missing from Folders adds nothing, because GetSubFolderIDs returns an empty
					// list for an unknown folder.
					if (_SelectedFolderAndSubFolderIDs == null)
					{
						var selectedFolderIDs = Field.Caching.ProjectCache.Instance.Settings.GetOfflineFileStoreFolderIDs(Type) ??
												new List<int>();

						var folderAndSubFolderIDs = selectedFolderIDs.SelectMany(f => GetSubFolderIDs(f, true, true));
						_SelectedFolderAndSubFolderIDs = folderAndSubFolderIDs.ToList();
					}

					return _SelectedFolderAndSubFolderIDs;
				}
			}
			private set
			{
				lock (FolderLock) { _SelectedFolderAndSubFolderIDs = value; }
			}
		}

		public FolderCache(ExtendedSQLiteConnection database, APP_FileStoreFolderTypeEnum type) : base(database)
		{
			Type = type;
			CreateTableLocked<FolderEntry>();
		}

		public APP_FileStoreFolder RootFolder => Folders?.FirstOrDefault(x => x.ParentID == null);

		public List<APP_FileStoreFolder> GetSubFolders(APP_FileStoreFolder folder, bool includeSelf = false, bool recursive = false)
		{
			// A null folder matches folders whose ParentID is null, so it returns the top-level
			// folders. A null Folders list gives an empty list.
			var subFolders = Folders?.Where(f => f.ParentID == folder?.ID).ToList() ?? new List<APP_FileStoreFolder>();

			if (recursive)
			{
				// Loops over a copy because AddRange grows subFolders inside the loop. Direct
				// children come first, then each child's descendants: if A and B are children and
				// A1 is under A, the result is A, B, A1.
				foreach (var subFolder in subFolders.ToList())
				{
					var subSubFolders = GetSubFolders(subFolder, false, true);
					subFolders.AddRange(subSubFolders);
				}
			}

			if (includeSelf)
			{
				// The folder itself goes last, even when it is null.
				subFolders.Add(folder);
			}

			return subFolders;
		}

		/// <summary>
		/// Resets the cached selected folder ids so the next call to SelectedFolderAndSubFolderIDs will fetch
		/// fresh selection, taking deleted folders into account. Remember to call this after file store is synced (if folders were deleted).
		/// </summary>
		internal void SetSelectedFoldersChanged()
		{
			SelectedFolderAndSubFolderIDs = null;
		}

		public List<APP_FileStoreFolder> GetSubFolders(int folderID, bool includeSelf = false, bool recursive = false)
		{
			var folder = GetFolder(folderID);
			if (folder != null)
			{
				return GetSubFolders(folder, includeSelf, recursive);
			}

			return new List<APP_FileStoreFolder>();
		}

		public List<int> GetSubFolderIDs(int folderID, bool includeSelf = false, bool recursive = false)
		{
			return GetSubFolders(folderID, includeSelf, recursive).Select(f => f.ID).ToList();
		}

		public List<APP_FileStoreFolder> GetParentFolders(int folderID, bool includeSelf = false)
		{
			var folder = GetFolder(folderID);
			return GetParentFolders(folder, includeSelf);
		}

		public List<APP_FileStoreFolder> GetParentFolders(APP_FileStoreFolder folder, bool includeSelf = false)
		{
			var parentFolders = new List<APP_FileStoreFolder>();

			if (folder == null)
			{
				return parentFolders;
			}

			if (includeSelf) { parentFolders.Add(folder); }

			// Climbs from the nearest parent upward. It stops at a folder with no parent, or when
			// a ParentID is not found in Folders.
			while (folder.ParentID != null)
			{
				var parentFolder = GetFolder(folder.ParentID.Value);

				if (parentFolder != null)
				{
					parentFolders.Add(parentFolder);
					folder = parentFolder;
				}
				else
				{
					break;
				}
			}

			return parentFolders;
		}

		public bool HasSubFolders(APP_FileStoreFolder folder)
		{
			return Folders?.Any(f => f.ParentID == folder?.ID) ?? false;
		}

		public APP_FileStoreFolder GetFolder(int folderID)
		{
			return Folders?.FirstOrDefault(f => f.ID == folderID);
		}

		FolderEntry GetEntry(int folderID)
		{
			return Database.Execute(db => db.Table<FolderEntry>().FirstOrDefault(folder => folder.FolderID == folderID && folder.FolderType == (int)Type));
		}

		protected override void LoadRemoteData()
		{
			// Failures go to LoadRemoteFailed. If the response has null Folders, the previous list
			// stays, but the log ID still advances.
			Field.Services.WS.FileStore.BeginFileStoreGetFolders2(Type, LatestLogID, LoadRemoteFailed, r =>
			{
				SetSelectedFoldersChanged();
				var folders = r.Value.Folders;
				if (folders != null) { Folders = folders; }

				LatestLogID = r.Value.LatestLogID;
				FinishedUpdating(true);
			});
		} 

		protected override void SaveToCache()
		{
			Database.Execute(db =>
			{
				var folderEntries = Folders.Select(folder => new FolderEntry(folder, Type)).ToList();
				// Deletes only rows of this type, so other types sharing the table keep their
				// rows. The sqlite-net InsertAll runs inside a transaction.
				db.Table<FolderEntry>().Delete(entry => entry.FolderType == (int)Type); //Remove old entries
				db.InsertAll(folderEntries, true);
			});
		}

		public override void Reset()
		{
			base.Reset();
			Folders = null;
            SelectedFolderAndSubFolderIDs = null;
			LatestLogID = 0;
		}

		public override void Clear()
		{
			// Deletes the rows of every folder type, not just this cache's type.
			Database.Execute(db => db.Table<FolderEntry>().Delete(x => true));
			Reset();
		}

		protected override bool LoadFromCache()
		{
			return Database.Execute(db =>
			{
				// Returns false when no rows exist for this type. As after a remote load, the
				// selection is built again from the folders read.
				SetSelectedFoldersChanged();
				Folders = db.Table<FolderEntry>().Where(entry => entry.FolderType == (int)Type).Select(entry => entry.Data).ToList();
				return Folders?.Any() ?? false;
			}); 
		}

		public List<APP_FileStoreFolder> GetSearchResults(string query, int? folderID)
		{
			if (string.IsNullOrWhiteSpace(query)) { return new List<APP_FileStoreFolder>();}

            // Lowercasing here and the search string in the database
            query = query.ToLower();

			// Searches the saved rows, so results match the last SaveToCache rather than Folders.
			// A null folderID searches every folder of this type. Otherwise it matches only that
			// folder's direct children.
			return Database.Execute(db => db.Table<FolderEntry>()
				.Where(x => x.FolderType == (int)Type && x.SearchString.Contains(query) && (folderID == null || x.ParentID == folderID))
				.Select(x => x.Data)
				.ToList());
		}

		class FolderEntry : CacheEntry<APP_FileStoreFolder>
		{
			public int FolderID { get; set; }
			public int FolderType { get; set; }

			public string SearchString { get; set; }

			public int? ParentID { get; set; }

			/// <summary>
			/// sqlite-net needs a parameterless constructor to build rows read from the table.
			/// </summary>
			public FolderEntry()
			{
			}

			public FolderEntry(APP_FileStoreFolder folder, APP_FileStoreFolderTypeEnum type)
			{
				Data = folder;
				FolderID = folder.ID;
				FolderType = (int)type;
				// Lowercased so the lowercased query in GetSearchResults can match it by
				// substring.
				SearchString = folder.Name?.ToLower();
				ParentID = folder.ParentID;
			}
		}
	}
}
