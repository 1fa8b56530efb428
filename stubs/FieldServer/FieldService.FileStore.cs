// Stand-in server: a project's file store. Folders of the Files, Published files and Shared files
// areas, the newest version of each file in them, distribution lists and version sets (chosen
// versions), search over names, file information, uploads into Files, and the files' bytes served
// at /files/{name}.
using System;
using System.Collections.Generic;
using System.Linq;
using Field.Service;
using Microsoft.AspNetCore.Http;

namespace FieldServer
{
	public partial class FieldService
	{
		ResponseResult FileStoreGetFolders2(Request r)
		{
			var type = r.Arg<APP_FileStoreFolderTypeEnum>("type");
			lock (_store.FileStoreLock)
			{
				var fs = _store.FileStore;
				var folders = fs.Folders.Where(f => f.ProjectID == r.Project.ID && f.Type == type).ToList();
				var files = fs.Latest(r.Project.ID, type).ToList();
				return new ResponseResult
				{
					Value = new APP_FileStoreFolderResult
					{
						LatestLogID = fs.LatestLogID,
						// The root first: the app takes the first folder without a parent as root.
						Folders = folders.OrderBy(f => f.ParentID != null).ThenBy(f => f.Name).Select(f =>
						{
							var ids = SubFolderIDs(folders, f.ID);
							var inside = files.Where(x => ids.Contains(x.FolderID)).ToList();
							var own = files.Count(x => x.FolderID == f.ID);
							return new APP_FileStoreFolder
							{
								FolderType = type, ID = f.ID, Name = f.Name, ParentID = f.ParentID,
								CanReadFiles = f.CanRead, CanWriteFiles = f.CanWrite, FileCount = own,
								// Its own files' size: the app adds up the sizes of a folder and its subfolders.
								Size = files.Where(x => x.FolderID == f.ID).Sum(x => (double)FileSize(x)), ContainsFiles = inside.Any(),
								Detail = own == 1 ? "1 file" : own + " files"
							};
						}).ToList()
					}
				};
			}
		}

		ResponseListAPP_FileStoreFile FileStoreGetFiles2(Request r)
		{
			var type = r.Arg<APP_FileStoreFolderTypeEnum>("type");
			var folderID = r.Arg<int>("folderID");
			lock (_store.FileStoreLock)
			{
				var folder = _store.FileStore.Folders.FirstOrDefault(f => f.ID == folderID && f.ProjectID == r.Project.ID && f.Type == type);
				if (folder == null)
					return new ResponseListAPP_FileStoreFile { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Folder not found" };
				if (!folder.CanRead)
					return new ResponseListAPP_FileStoreFile { Result = RemoteResponseExecutionResultEnum.PermissionFail, Message = "No access to the files in this folder" };
				return new ResponseListAPP_FileStoreFile { Value = Files(_store.FileStore.Latest(r.Project.ID, type).Where(f => f.FolderID == folderID)) };
			}
		}

		ResponseListAPP_FileStoreFile FileStoreGetFilesByMasterID2(Request r)
		{
			var type = r.Arg<APP_FileStoreFolderTypeEnum>("type");
			var ids = r.Arg<List<int>>("assetMasterIDs") ?? new List<int>();
			lock (_store.FileStoreLock)
				return new ResponseListAPP_FileStoreFile { Value = Files(Readable(r, _store.FileStore.Latest(r.Project.ID, type)).Where(f => ids.Contains(f.AssetMasterID))) };
		}

		ResponseListAPP_DistributionList FileStoreGetDistributionLists2(Request r)
		{
			lock (_store.FileStoreLock)
				return new ResponseListAPP_DistributionList
				{
					Value = _store.FileStore.DistributionLists.Where(l => l.ProjectID == r.Project.ID).OrderBy(l => l.Name)
						.Select(l => new APP_DistributionList { ID = l.ID, Name = l.Name, Description = l.Description, FileCount = ListFiles(l).Count() }).ToList()
				};
		}

		ResponseListAPP_FileStoreFile FileStoreGetDistributionListFiles2(Request r) =>
			ListFiles(r, _store.FileStore.DistributionLists, r.Arg<int>("distributionListID"), APP_FileStoreFolderTypeEnum.DistributionList, null);

		ResponseListAPP_FileStoreFile FileStoreGetDistributionListFilesByMasterID(Request r) =>
			ListFiles(r, _store.FileStore.DistributionLists, r.Arg<int>("distributionListID"), APP_FileStoreFolderTypeEnum.DistributionList, r.Arg<List<int>>("assetMasterIDs") ?? new List<int>());

		ResponseListAPP_VersionSet FileStoreGetVersionSets(Request r)
		{
			lock (_store.FileStoreLock)
				return new ResponseListAPP_VersionSet
				{
					Value = _store.FileStore.VersionSets.Where(l => l.ProjectID == r.Project.ID).OrderBy(l => l.Name)
						.Select(l => new APP_VersionSet { ID = l.ID, Name = l.Name, Description = l.Description }).ToList()
				};
		}

		ResponseListAPP_FileStoreFile FileStoreGetVersionSetFiles(Request r) =>
			ListFiles(r, _store.FileStore.VersionSets, r.Arg<int>("versionSetID"), APP_FileStoreFolderTypeEnum.VersionSet, null);

		ResponseListAPP_FileStoreFile FileStoreGetVersionSetFilesByMasterID(Request r) =>
			ListFiles(r, _store.FileStore.VersionSets, r.Arg<int>("versionSetID"), APP_FileStoreFolderTypeEnum.VersionSet, r.Arg<List<int>>("assetMasterIDs") ?? new List<int>());

		/// <summary>
		/// Files whose name, caption or description holds the text: in a list, in the folder alone
		/// (onlyThisFolder) or in the folder and all below it (the whole area from its root).
		/// </summary>
		ResponseAPP_FileStoreSearch FileStoreSearch2(Request r)
		{
			var search = r.Arg<string>("search")?.Trim() ?? "";
			var type = r.Arg<APP_FileStoreFolderTypeEnum>("type");
			var containerID = r.Arg<int>("containerID");
			var onlyThisFolder = r.Arg<bool>("onlyThisFolder");
			if (search.Length < 3)
				return new ResponseAPP_FileStoreSearch { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Search for at least 3 characters" };
			lock (_store.FileStoreLock)
			{
				var fs = _store.FileStore;
				List<APP_FileStoreFile> found;
				switch (type)
				{
					case APP_FileStoreFolderTypeEnum.DistributionList:
					case APP_FileStoreFolderTypeEnum.VersionSet:
						var lists = type == APP_FileStoreFolderTypeEnum.DistributionList ? fs.DistributionLists : fs.VersionSets;
						found = lists.Where(l => l.ProjectID == r.Project.ID && (l.ID == containerID || containerID == 0))
							.SelectMany(l => ListFiles(l).Select(f => ToApp(f, type, l.ID))).ToList();
						break;
					default:
						var folders = fs.Folders.Where(f => f.ProjectID == r.Project.ID && f.Type == type).ToList();
						var root = folders.FirstOrDefault(f => f.ParentID == null);
						var start = folders.Any(f => f.ID == containerID) ? containerID : root?.ID ?? 0;
						var ids = onlyThisFolder ? new HashSet<int> { start } : SubFolderIDs(folders, start);
						found = Files(Readable(r, fs.Latest(r.Project.ID, type)).Where(f => ids.Contains(f.FolderID)));
						break;
				}
				return new ResponseAPP_FileStoreSearch { Value = new APP_FileStoreSearch { Files = found.Where(f => Matches(f, search)).ToList() } };
			}
		}

		/// <summary>
		/// One version of a file, as it stands in the area or list it was opened from, with its
		/// properties.
		/// </summary>
		ResponseAPP_FileInformation FileStoreGetFileInformation3(Request r)
		{
			var uploadID = r.Arg<int>("uploadID");
			var type = r.Arg<APP_FileStoreFolderTypeEnum>("type");
			var listID = r.Arg<int?>("listID");
			lock (_store.FileStoreLock)
			{
				var file = Readable(r, _store.FileStore.Files.Where(f => f.UploadID == uploadID && f.ProjectID == r.Project.ID)).FirstOrDefault();
				if (file == null)
					return new ResponseAPP_FileInformation { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "File not found" };
				var shownAs = type == APP_FileStoreFolderTypeEnum.DistributionList || type == APP_FileStoreFolderTypeEnum.VersionSet ? type : file.Type;
				var properties = new List<PropertyValue>();
				if (file.UploadedBy != null)
					properties.Add(new PropertyValue { Name = "Uploaded by", StoredValue = file.UploadedBy, DisplayValue = file.UploadedBy });
				if (!string.IsNullOrEmpty(file.Description))
					properties.Add(new PropertyValue { Name = "Description", StoredValue = file.Description, DisplayValue = file.Description });
				properties.AddRange(file.Properties.Select(p => new PropertyValue { Name = p.Key, StoredValue = p.Value, DisplayValue = p.Value }));
				return new ResponseAPP_FileInformation
				{
					Value = new APP_FileInformation { File = ToApp(file, shownAs, shownAs == file.Type ? null : listID), Properties = properties }
				};
			}
		}

		ResponseInt FileStoreGetLatestLogID(Request r)
		{
			lock (_store.FileStoreLock)
				return new ResponseInt { Value = _store.FileStore.LatestLogID };
		}

		/// <summary>
		/// The newest versions of the files kept offline: of the chosen folders and files of each
		/// area (of the enabled areas), and of the kept files of each list; and the kept files that
		/// are gone.
		/// </summary>
		ResponseAPP_FileStoreUpdatedFiles FileStoreGetUpdatedFiles3(Request r)
		{
			var data = r.Arg<APP_FileStoreUpdatedFilesData>("data") ?? new APP_FileStoreUpdatedFilesData();
			lock (_store.FileStoreLock)
			{
				var fs = _store.FileStore;
				List<APP_FileStoreFile> Area(APP_FileStoreFolderTypeEnum type, bool enabled, List<int> folderIDs, List<int> masterIDs) => !enabled ? new List<APP_FileStoreFile>() :
					Files(Readable(r, fs.Latest(r.Project.ID, type)).Where(f => (folderIDs?.Contains(f.FolderID) ?? false) || (masterIDs?.Contains(f.AssetMasterID) ?? false)));
				List<APP_FileStoreFile> Lists(List<SeedFileList> lists, APP_FileStoreFolderTypeEnum type, List<APP_FileStoreUpdatedFilesFileList> wanted) =>
					(wanted ?? new List<APP_FileStoreUpdatedFilesFileList>()).SelectMany(w => lists.Where(l => l.ID == w.ListID && l.ProjectID == r.Project.ID)
						.SelectMany(l => ListFiles(l).Where(f => w.AssetMasterIDs?.Contains(f.AssetMasterID) ?? false).Select(f => ToApp(f, type, l.ID)))).ToList();

				var result = new APP_FileStoreUpdatedFiles
				{
					Files = Area(APP_FileStoreFolderTypeEnum.Files, data.FilesEnabled, data.FolderIDs, data.AssetMasterIDs)
						.Concat(Area(APP_FileStoreFolderTypeEnum.SharedFiles, data.SharedFilesEnabled, data.SharedFolderIDs, data.SharedAssetMasterIDs)).ToList(),
					PublishedFiles = Area(APP_FileStoreFolderTypeEnum.PublishedFiles, data.PublishedFilesEnabled, data.PublishedFolderIDs, data.PublishedAssetMasterIDs),
					DistributionListFiles = Lists(fs.DistributionLists, APP_FileStoreFolderTypeEnum.DistributionList, data.DistributionListFiles),
					VersionSetFiles = Lists(fs.VersionSets, APP_FileStoreFolderTypeEnum.VersionSet, data.VersionSetFiles),
				};
				var current = result.Files.Concat(result.PublishedFiles).Concat(result.DistributionListFiles).Concat(result.VersionSetFiles).ToList();
				var existing = data.ExistingFiles ?? new List<APP_FileStoreFileReference>();
				// To download: the kept files the device lacks, or holds in another version.
				result.UpdatedFiles = current.Where(f => !existing.Any(e => e.AssetMasterID == f.AssetMasterID && e.UploadID == f.UploadID)).ToList();
				result.RemovedFiles = existing.Where(e => !fs.Files.Any(f => f.AssetMasterID == e.AssetMasterID && f.ProjectID == r.Project.ID))
					.Select(e => new APP_FileStoreFile { AssetMasterID = e.AssetMasterID, UploadID = e.UploadID }).ToList();
				result.RemovedFolders = new List<APP_FileStoreFolder>();
				return new ResponseAPP_FileStoreUpdatedFiles { Value = result };
			}
		}

		/// <summary>
		/// The Files folders to upload into, with whether the user may write to each.
		/// </summary>
		ResponseAPP_FileUpload FileStoreGetUploadInfo2(Request r)
		{
			lock (_store.FileStoreLock)
				return new ResponseAPP_FileUpload
				{
					Value = new APP_FileUpload
					{
						Folders2 = _store.FileStore.Folders.Where(f => f.ProjectID == r.Project.ID && f.Type == APP_FileStoreFolderTypeEnum.Files)
							.OrderBy(f => f.ParentID != null).ThenBy(f => f.Name)
							.Select(f => new APP_FileStoreFolder
							{
								FolderType = f.Type, ID = f.ID, Name = f.Name, ParentID = f.ParentID, CanReadFiles = f.CanRead, CanWriteFiles = f.CanWrite
							}).ToList()
					}
				};
		}

		/// <summary>
		/// A file into a Files folder the user may write to: a new file, or the next version of the
		/// file of the same name there.
		/// </summary>
		RemoteResponse FileStoreUpload(Request r)
		{
			var data = r.Arg<APP_FileUploadData>("data");
			var name = data?.FileName?.Trim();
			if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0)
				return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "The file has no name" };
			if (data.FileData == null)
				return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "The file is empty" };
			lock (_store.FileStoreLock)
			{
				var fs = _store.FileStore;
				var folder = fs.Folders.FirstOrDefault(f => f.ID == data.FolderID && f.ProjectID == r.Project.ID && f.Type == APP_FileStoreFolderTypeEnum.Files);
				if (folder == null)
					return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Folder not found" };
				if (!folder.CanWrite)
					return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.PermissionFail, Message = "You do not have permissions to add files to this folder" };
				var previous = fs.Latest(r.Project.ID, folder.Type).FirstOrDefault(f => f.FolderID == folder.ID && string.Equals(f.Filename, name, StringComparison.OrdinalIgnoreCase));
				var uploadID = fs.Files.Select(f => f.UploadID).DefaultIfEmpty(0).Max() + 1;
				var stored = uploadID + "-" + name;
				fs.Uploaded[stored] = data.FileData;
				fs.Files.Add(new SeedFile
				{
					UploadID = uploadID, AssetMasterID = previous?.AssetMasterID ?? fs.Files.Select(f => f.AssetMasterID).DefaultIfEmpty(0).Max() + 1,
					ProjectID = r.Project.ID, Type = folder.Type, FolderID = folder.ID, Filename = name, Caption = previous?.Caption,
					Version = (previous?.Version ?? 0) + 1, Uploaded = DateTime.UtcNow, UploadedBy = (r.User.FirstName + " " + r.User.LastName).Trim(), Data = stored, Size = data.FileData.Length,
					Properties = (data.Properties ?? new List<APP_FileUploadProperty>()).ToDictionary(p => "Property " + p.Key, p => p.Value)
				});
				fs.LatestLogID++;
				return new RemoteResponse();
			}
		}

		/// <summary>
		/// GET /files/{uploadID}/{name}?auth=...: the bytes of a version of a file, for a user of
		/// its project.
		/// </summary>
		public static IResult FileStoreDownload(Store store, HttpContext context)
		{
			var user = store.UserForAuth(context.Request.Query["auth"]);
			if (user == null)
				return Results.Unauthorized();
			var name = (string)context.Request.RouteValues["name"];
			byte[] data = null;
			lock (store.FileStoreLock)
			{
				var file = int.TryParse((string)context.Request.RouteValues["uploadID"], out var id)
					? store.FileStore.Files.FirstOrDefault(f => f.UploadID == id && f.Filename == name && user.Projects.Contains(f.ProjectID)) : null;
				if (file != null && (store.FileStore.Folders.FirstOrDefault(d => d.ID == file.FolderID)?.CanRead ?? false))
					data = store.FileStore.Data(file.Data);
			}
			return data == null ? Results.NotFound() : Results.Bytes(data, ContentType(name));
		}

		static string ContentType(string name)
		{
			switch (System.IO.Path.GetExtension(name).ToLowerInvariant())
			{
				case ".pdf": return "application/pdf";
				case ".png": return "image/png";
				case ".jpg": case ".jpeg": return "image/jpeg";
				default: return "application/octet-stream";
			}
		}

		ResponseListAPP_FileStoreFile ListFiles(Request r, List<SeedFileList> lists, int listID, APP_FileStoreFolderTypeEnum type, List<int> masterIDs)
		{
			lock (_store.FileStoreLock)
			{
				var list = lists.FirstOrDefault(l => l.ID == listID && l.ProjectID == r.Project.ID);
				if (list == null)
					return new ResponseListAPP_FileStoreFile { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "List not found" };
				return new ResponseListAPP_FileStoreFile
				{
					Value = ListFiles(list).Where(f => masterIDs == null || masterIDs.Contains(f.AssetMasterID)).Select(f => ToApp(f, type, list.ID)).ToList()
				};
			}
		}

		IEnumerable<SeedFile> ListFiles(SeedFileList list) =>
			list.UploadIDs.Select(id => _store.FileStore.Files.FirstOrDefault(f => f.UploadID == id)).Where(f => f != null).OrderBy(f => f.Filename);

		/// <summary>
		/// Drops the files of folders whose files the user may not read.
		/// </summary>
		IEnumerable<SeedFile> Readable(Request r, IEnumerable<SeedFile> files) =>
			files.Where(f => _store.FileStore.Folders.FirstOrDefault(d => d.ID == f.FolderID)?.CanRead ?? false);

		static HashSet<int> SubFolderIDs(List<SeedFolder> folders, int id)
		{
			var ids = new HashSet<int> { id };
			for (var added = true; added;)
				added = folders.Where(f => f.ParentID != null && ids.Contains(f.ParentID.Value)).Select(f => ids.Add(f.ID)).ToList().Any(a => a);
			return ids;
		}

		static bool Matches(APP_FileStoreFile file, string search) =>
			new[] { file.Filename, file.Caption, file.Description }.Any(t => t?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);

		List<APP_FileStoreFile> Files(IEnumerable<SeedFile> files) => files.OrderBy(f => f.Filename).Select(f => ToApp(f, f.Type, null)).ToList();

		long FileSize(SeedFile file) => file.Size > 0 ? file.Size : _store.FileStore.Data(file.Data)?.Length ?? 0;

		APP_FileStoreFile ToApp(SeedFile file, APP_FileStoreFolderTypeEnum type, int? listID)
		{
			var size = FileSize(file);
			// The cached copy is found under the same address as the download's.
			var url = DownloadUrl("/files/" + file.UploadID + "/" + Uri.EscapeDataString(file.Filename ?? ""));
			var image = new[] { ".png", ".jpg", ".jpeg" }.Contains(System.IO.Path.GetExtension(file.Filename ?? "").ToLowerInvariant());
			return new APP_FileStoreFile
			{
				AssetMasterID = file.AssetMasterID, UploadID = file.UploadID, Filename = file.Filename, Caption = file.Caption,
				Description = file.Description, DownloadURL2 = url, ThumbnailURL = image ? url : null,
				SizeString = size < 1024 ? size + " B" : size < 1024 * 1024 ? (size / 1024.0).ToString("0.#") + " KB" : (size / 1048576.0).ToString("0.#") + " MB",
				FileSize = size, Uploaded = file.Uploaded, FolderID = file.FolderID, DrawingID = file.DrawingID, Version = file.Version,
				FolderType = type, ListID = listID
			};
		}
	}
}
