/*
 * Drives the app's file store through a scripted host session the way a user would, and checks the
 * server's own rules through the mobile client and plain HTTP. Each UI test opens a fresh session
 * with `OpenBox`, which logs in and waits for the root listing. `Do` acts and returns the screen
 * that follows, and `WaitFor` returns the screen once it contains the given text. All tests share
 * one server through the "server" collection, so files uploaded here stay in the store for later
 * tests, and assertions read the store under `FileStoreLock`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CalbedexID.ClientLib.Portable.Login;
using CalbedexShared.RPC;
using Field.Service;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// The file store (the Box tab) through the host as a user has it: browsing the areas and lists,
	/// searching, opening a file and its information, keeping files offline, uploading.
	/// </summary>
	[Collection("server")]
	public class FileStoreTests
	{
		/// <summary>
		/// Shared server fixture, used to read the server's store directly and compare it with what
		/// the app shows.
		/// </summary>
		readonly ServerFixture _server;

		public FileStoreTests(ServerFixture server)
		{
			_server = server;
		}

		/// <summary>
		/// Returns an open session that the caller must dispose. Waiting for the handbook row makes
		/// sure the root has finished loading, so the next `Do` does not act on a half-built page.
		/// </summary>
		static HostSession OpenBox()
		{
			var app = new HostSession();
			app.LogIn("local/anna@example.com", "anna-pass", "Harbour House");
			app.Do("tap Box");
			// The root has loaded its folders and files before the user goes on.
			app.WaitFor("row: Project handbook.pdf");
			return app;
		}

		[Fact]
		public void BoxShowsFoldersNewestVersionsDistributionListsAndVersionSets()
		{
			using (var app = OpenBox())
			{
				// The whole block is matched at once, which pins the order: the Folders section,
				// each folder with its row button, then the Files section with the size.
				var root = app.WaitFor("row: # Folders\nrow: Contracts | button: ⋯\nrow: Drawings | button: ⋯\nrow: Photos | button: ⋯\nrow: # Files\nrow: Project handbook.pdf | 609 B");
				Assert.Contains("== Files (local)", root);
				Assert.Contains("row: # Folders\nrow: Contracts | button: ⋯\nrow: Drawings | button: ⋯\nrow: Photos | button: ⋯\nrow: # Files\nrow: Project handbook.pdf | 609 B", root);

				app.Do("tap Drawings");
				var drawings = app.WaitFor("row: Site plan level 1.pdf");
				Assert.Contains("row: Architect", drawings);
				Assert.Contains("row: Site plan level 1.pdf | 609 B · 11/20/2026 10:30", drawings);
				// Only one row per file name may appear, so the folder lists just the newest
				// version; the older version with another timestamp is reached only through the
				// version set at the end of this test.
				Assert.Single(drawings.Split('\n').Where(l => l.StartsWith("row: Site plan level 1.pdf")));

				app.Do("back");
				app.WaitFor("== Files (local)");
				// Tapping the area title opens the area picker, which lists the other views as
				// buttons.
				Assert.Contains("button: Version sets", app.Do("tap Files (local)"));
				app.Do("tap Distribution lists");
				Assert.Contains("row: Client\nrow: Subcontractors", app.WaitFor("row: Client\nrow: Subcontractors"));
				app.Do("tap Subcontractors");
				// A distribution list gathers files from several folders, here a photo and a
				// drawing, each with its size and timestamp.
				Assert.Contains("row: Facade east.png | 135 B · 11/25/2026 14:00 | button: ⋯\nrow: Site plan level 1.pdf | 609 B · 11/20/2026 10:30", app.WaitFor("row: Facade east.png | 135 B · 11/25/2026 14:00 | button: ⋯\nrow: Site plan level 1.pdf | 609 B · 11/20/2026 10:30"));

				app.Do("back");
				app.WaitFor("== Distribution lists");
				// The list page is titled with the area, so tapping its title reopens the same
				// picker to switch to version sets.
				app.Do("tap Distribution lists");
				app.Do("tap Version sets");
				app.WaitFor("row: Tender");
				app.Do("tap Tender");
				// The tender set holds the first version of the site plan.
				Assert.Contains("row: Site plan level 1.pdf | 609 B · 10/01/2026 09:00", app.WaitFor("row: Site plan level 1.pdf | 609 B · 10/01/2026 09:00"));
			}
		}

		[Fact]
		public void SearchFindsFilesInThisFolderOrAllFoldersAndKeepsTheQuery()
		{
			using (var app = OpenBox())
			{
				Assert.Contains("== Search", app.Do("tap Search"));
				app.Do("type Search hand");
				// A search result shows the file name and the folder it lives in, here the root
				// named Files.
				Assert.Contains("row: Project handbook.pdf | Files", app.WaitFor("row: Project handbook.pdf | Files"));

				// In this folder only the root's own files; in all folders those of every folder.
				app.Do("type Search facade");
				// Waiting for the echoed query makes sure the search has run. The photo is missing
				// because it lives in Photos, not in the folder searched.
				Assert.DoesNotContain("row: Facade east.png", app.WaitFor("search [Search]: facade"));
				app.Do("tap All folders");
				Assert.Contains("row: Facade east.png | Photos", app.WaitFor("row: Facade east.png | Photos"));

				// Under 3 characters the earlier searches show instead.
				app.Do("type Search fa");
				// A query under 3 characters shows the history, and "facade" appears there because
				// the earlier search was kept.
				var history = app.WaitFor("row: facade");
				Assert.DoesNotContain("row: Facade east.png", history);

				app.Do("type Search facade");
				app.WaitFor("row: Facade east.png");
				app.Do("tap Facade east.png");
				Assert.Contains("Facade, east side", app.WaitFor("Facade, east side"));
			}
		}

		[Fact]
		public void FileOpensInThePdfViewerOrAsADrawingAndItsInfoShowsTheVersionAndProperties()
		{
			using (var app = OpenBox())
			{
				app.Do("tap Drawings");
				app.WaitFor("row: Architect");
				app.Do("tap Architect");
				app.WaitFor("row: A-101 Plan level 1.pdf");
				app.Do("tap A-101 Plan level 1.pdf");
				// A file in Architect opens on the drawing page, not the PDF viewer, so the first
				// line of the screen is that page's title.
				Assert.StartsWith("== DrawingPage", app.WaitFor("drawing: A-101 Plan level 1"));
				app.Do("back");
				// The first back leaves the drawing page and the second leaves Architect, which
				// lands on Drawings.
				app.Do("back");
				app.WaitFor("row: Site plan level 1.pdf");
				app.Do("tap Site plan level 1.pdf");
				// "1 pages" appears once the viewer has rendered the document, so it is the signal
				// that the PDF has opened.
				var viewer = app.WaitFor("1 pages");
				Assert.Contains("== Site plan level 1.pdf", viewer);
				Assert.Contains("button: Open file", viewer);

				app.Do("tap Info");
				var info = app.WaitFor("Discipline");
				// The information page shows version 2 because the folder holds only the newest
				// version of this file.
				Assert.Contains("Version\n2", info);
				Assert.Contains("Size\n609 B", info);
				Assert.Contains("Description\nRevised after the fire review.", info);
				// The file's custom properties follow the fixed fields as name and value pairs, in
				// the order given here.
				Assert.Contains("Discipline\nArchitecture\nStatus\nApproved", info);

				app.Do("tap Close");
				app.Do("back");
				app.Do("back");
				// A row's drop-down opens the file's information too.
				app.WaitFor("row: Project handbook.pdf");
				// The "name | ⋯" form taps the row's drop-down button rather than the row itself.
				app.Do("tap Project handbook.pdf | ⋯");
				app.Do("tap File information");
				Assert.Contains("Version\n1", app.WaitFor("Uploaded by"));
				app.Do("back");
				app.WaitFor("row: Contracts");
				app.Do("tap Contracts");
				// The folder is listed, but its files are refused with this message instead of
				// being shown.
				Assert.Contains("You do not have access to the files in this folder.", app.WaitFor("You do not have access to the files in this folder."));
			}
		}

		[Fact]
		public void UploadIsRefusedWithoutWritePermissionThenStandsInTheFolderAndIsFoundAndOpened()
		{
			// The test PDF copied to the output folder; its size is the 609 B shown for the file
			// rows.
			var pdf = Path.Combine(AppContext.BaseDirectory, "files", "site-plan-level-1.pdf");
			using (var app = OpenBox())
			{
				app.Do("tap Drawings");
				app.WaitFor("row: Architect");
				app.Do("tap Architect");
				app.WaitFor("== Architect");
				// `pick` is given before Plus so that the file picker Plus opens returns this
				// file.
				app.Do("pick " + pdf);
				// In Architect the user may not write, so Plus alerts at once and no upload page
				// opens.
				Assert.Contains("-- alert No permissions", app.Do("tap Plus"));
				app.Do("tap OK");
				app.Do("back");
				app.WaitFor("== Drawings");

				// Offline, the picked file goes no further than the "No connection" notice, and
				// Cancel drops it.
				app.Do("offline");
				app.Do("pick " + pdf);
				app.Do("tap Plus");
				Assert.Contains("No connection", app.WaitFor("No connection"));
				app.Do("tap Cancel");
				app.Do("online");
				app.Do("pick " + pdf);
				app.Do("tap Plus");
				// The upload page starts in the folder it was opened from, with the name taken
				// from the picked file.
				var upload = app.WaitFor("row: Folder | Drawings");
				Assert.Contains("row: entry [Name]: site-plan-level-1.pdf", upload);

				// Into a folder the user may only read, the server refuses: the page stays and shows why.
				app.Do("tap Folder");
				app.Do("tap Drawings");
				app.Do("tap Architect");
				app.Do("tap OK");
				app.Do("tap Upload");
				Assert.Contains("== UploadFilePage", app.WaitFor("You do not have permissions to add files to this folder"));
				app.Do("tap OK");
				app.Do("tap Folder");
				app.Do("tap Drawings");
				app.Do("tap OK");

				// A name of only spaces counts as missing, and the client refuses it before
				// sending.
				app.Do("type Name      ");
				Assert.Contains("-- alert File name is missing", app.Do("tap Upload"));
				app.Do("tap OK");

				app.Do("type Name Pour record L2.pdf");
				app.Do("tap Upload");
				// After a successful upload the app returns to Drawings, which now lists the new
				// file.
				var folder = app.WaitFor("row: Pour record L2.pdf");
				Assert.Contains("== Drawings", folder);
				Assert.Contains("row: Pour record L2.pdf | 609 B", folder);

				var store = _server.Server.Store;
				// The store is read under its lock because the server's request threads write to
				// it.
				lock (store.FileStoreLock)
				{
					var file = store.FileStore.Files.Single(f => f.Filename == "Pour record L2.pdf");
					// The file went into Drawings (1002), is new so starts at version 1, and its
					// stored bytes equal the picked PDF.
					Assert.Equal(1002, file.FolderID);
					Assert.Equal(1, file.Version);
					Assert.Equal(File.ReadAllBytes(pdf), store.FileStore.Data(file.Data));
				}

				app.Do("tap Search");
				app.Do("tap All folders");
				// "pour rec" has at least 3 characters, so it searches; with All folders on, the
				// new file is found from the root.
				app.Do("type Search pour rec");
				app.WaitFor("row: Pour record L2.pdf");
				app.Do("tap Pour record L2.pdf");
				var viewer = app.WaitFor("1 pages");
				Assert.Contains("== Pour record L2.pdf", viewer);
			}
		}

		[Fact]
		public void FolderKeptOfflineComesDownOnWiFiOnlyAndShowsOffline()
		{
			// The data folder is kept so the second session at the end can start again on the same
			// device data.
			string data;
			using (var app = OpenBox())
			{
				data = app.DataFolder;
				// The files kept on the device, and those of Drawings and its subfolder on the server
				// (with what other tests uploaded there).
				var kept = Path.Combine(app.DataFolder, "PersistentCache", "DataCache");
				// Lists the contents of the cached files as sorted base64, leaving out `.tmp`
				// files that are still downloading. The result can then be compared with the
				// server's files regardless of order, and it is empty before the cache folder
				// exists.
				string[] Kept() => Directory.Exists(kept) ? Directory.GetFiles(kept).Where(f => !f.EndsWith(".tmp")).Select(f => Convert.ToBase64String(File.ReadAllBytes(f))).OrderBy(b => b).ToArray() : new string[0];
				// Downloads run in the background: the screen is looked at again until they are in.
				void WaitUntilKept(int count)
				{
					// Polls up to 40 times, 250 ms apart (about 10 s), and refreshes the screen
					// with `show` between reads.
					for (var i = 0; i < 40 && Kept().Length < count; i++)
					{
						Thread.Sleep(250);
						app.Do("show");
					}
				}
				var store = _server.Server.Store;
				string[] drawings;
				// The expected cache is the newest files of Drawings and its subfolder, read
				// before any download. It includes what other tests uploaded there.
				lock (store.FileStoreLock)
					drawings = store.FileStore.Latest(101, APP_FileStoreFolderTypeEnum.Files).Where(f => f.FolderID == 1002 || f.FolderID == 1005)
						.Select(f => Convert.ToBase64String(store.FileStore.Data(f.Data))).OrderBy(b => b).ToArray();

				// On cellular the folder is marked as kept, but nothing downloads, as the empty
				// cache checked below shows.
				app.Do("online cellular");
				app.Do("tap Drawings");
				app.WaitFor("row: Site plan level 1.pdf");
				Assert.Contains("toolbar: Remove from device", app.Do("tap Make available offline"));
				app.Do("tap Architect");
				app.WaitFor("row: A-101 Plan level 1.pdf");
				// The subfolder is kept through its parent, so it cannot be removed from the
				// device on its own.
				Assert.Contains("-- alert Cannot remove this folder", app.Do("tap Remove from device"));
				app.Do("tap OK");
				Assert.Empty(Kept());

				// On WiFi the folder's files, the subfolder's drawing too, come down.
				app.Do("online");
				// Back on WiFi the pending downloads run, and the cache must hold exactly the
				// server's files.
				WaitUntilKept(drawings.Length);
				Assert.Equal(drawings, Kept());

				app.Do("offline");
				app.Do("back");
				app.Do("back");
				// A file never kept offline doesn't come down without the network.
				app.Do("tap Project handbook.pdf");
				// The handbook was never kept, so offline it fails with a hint to keep it offline.
				Assert.Contains("Make the file available offline to open it without a connection.", app.WaitFor("Could not open file"));
				app.Do("back");
				app.Do("tap Files (local)");
				app.Do("tap Offline files");
				// Offline files groups what is kept by area, with Drawings under the Files
				// section.
				Assert.StartsWith("== Offline files", app.WaitFor("row: # Files\nrow: Drawings | "));
				app.Do("tap Drawings");
				app.WaitFor("row: Site plan level 1.pdf");
				app.Do("tap Site plan level 1.pdf");
				Assert.Contains("1 pages", app.WaitFor("1 pages"));

				// Offline a search looks in the files on the device, and a file's information can't load.
				app.Do("back");
				app.Do("tap Search");
				app.Do("type Search site plan");
				var search = app.WaitFor("row: Site plan level 1.pdf | Drawings");
				// Offline the search looks only in files on the device and says the results are
				// limited.
				Assert.Contains("The results are limited. Connect to the internet to get all results.", search);
				app.Do("tap Cancel");
				// Opens an asset through a link; offline its information cannot load, so "No
				// connection" shows.
				app.Do("link calbedex:openasset/3/101");
				Assert.Contains("No connection", app.WaitFor("No connection"));

				// A single file and a folder of Shared files kept too, both come down on WiFi.
				app.Do("online");
				// Closes the page that the link left open.
				app.Do("tap Close");
				app.Do("back");
				app.Do("tap Offline files");
				app.Do("tap Files");
				app.WaitFor("row: Project handbook.pdf");
				app.Do("tap Project handbook.pdf | ⋯");
				app.Do("tap Make available offline");
				app.Do("tap Files (local)");
				app.Do("tap Shared files");
				app.WaitFor("row: From the client");
				app.Do("tap From the client");
				Assert.Contains("toolbar: Remove from device", app.Do("tap Make available offline"));
				// Two more cached files are expected: the single handbook and what the shared
				// folder holds.
				WaitUntilKept(drawings.Length + 2);
				Assert.Equal(drawings.Length + 2, Kept().Length);
			}

			// After a new start without the network, Offline files lists all that was kept, and the
			// single file opens.
			using (var app = new HostSession(data))
			{
				app.Do("offline");
				app.Do("tap Box");
				app.WaitFor("row: Project handbook.pdf");
				app.Do("tap Files (local)");
				app.Do("tap Offline files");
				var offline = app.WaitFor("row: # Shared files\nrow: From the client | ");
				Assert.Contains("row: # Files\nrow: Drawings | ", offline);
				Assert.Contains("\nrow: Project handbook.pdf | ", offline);
				Assert.Contains("row: # Shared files\nrow: From the client | ", offline);
				app.Do("tap Project handbook.pdf");
				Assert.Contains("1 pages", app.WaitFor("1 pages"));
			}
		}

		[Fact]
		public async Task ServerRulesUploadsVersionsSearchPermissionsAndDownloads()
		{
			// Signs in at the ID service; its auth value becomes the session for the Field client
			// and the query string on downloads.
			var user = await new IDClient("http://localhost:54799/id/service.aspx").LoginAsync("anna@example.com", "anna-pass");
			var field = new FieldServiceMobileClient(new BasicRequestInfo { Session = new SessionRequest { Auth = user.Auth } }, 101,
				"http://localhost:54799/EntryPoints/Mobile/FieldServiceMobile.aspx");
			var bytes = new byte[] { 1, 2, 3, 4, 5 };
			// Every upload sends the same 5 bytes, so the stored size must read "5 B".
			APP_FileUploadData Upload(int folderID, string name) => new APP_FileUploadData { FileData = bytes, FolderID = folderID, FileName = name, Modified = DateTime.UtcNow };

			// Uploads: Files folders with write permission only, a name, and the same name again is
			// the next version of the same file.
			Assert.Equal("PermissionFail", Assert.Throws<BaseClient.ServerException>(() => field.FileStoreUpload(Upload(1005, "Rules check.pdf"))).ResultCode);
			Assert.Equal("FlowFail", Assert.Throws<BaseClient.ServerException>(() => field.FileStoreUpload(Upload(2002, "Rules check.pdf"))).ResultCode);
			Assert.Equal("FlowFail", Assert.Throws<BaseClient.ServerException>(() => field.FileStoreUpload(Upload(1002, "  "))).ResultCode);
			// Each successful upload adds one log entry, so after the two uploads below the latest
			// log ID must be 2 higher.
			var logID = field.FileStoreGetLatestLogID().Value;
			Assert.Equal(RemoteResponseExecutionResultEnum.Success, field.FileStoreUpload(Upload(1003, "Rules check.pdf")).Result);
			// The same name in the same folder does not make a second file; `Assert.Single` and
			// version 2 below prove the second upload became the next version.
			Assert.Equal(RemoteResponseExecutionResultEnum.Success, field.FileStoreUpload(Upload(1003, "Rules check.pdf")).Result);
			Assert.Equal(logID + 2, field.FileStoreGetLatestLogID().Value);
			var photos = field.FileStoreGetFiles2(APP_FileStoreFolderTypeEnum.Files, 1003).Value;
			var check = Assert.Single(photos, f => f.Filename == "Rules check.pdf");
			Assert.Equal(2, check.Version);
			Assert.Equal("5 B", check.SizeString);
			var folders = field.FileStoreGetFolders2(APP_FileStoreFolderTypeEnum.Files, 0).Value.Folders;
			Assert.Equal(1001, folders.First().ID);
			// Each folder's `FileCount` must equal the number of files the folder listing returns.
			Assert.Equal(photos.Count, folders.Single(f => f.ID == 1003).FileCount);

			// Versions: the area holds the newest, a version set the version it was made with.
			Assert.Equal(2, field.FileStoreGetFilesByMasterID2(APP_FileStoreFolderTypeEnum.Files, new List<int> { 501 }).Value.Single().Version);
			var tender = field.FileStoreGetVersionSetFilesByMasterID(401, new List<int> { 501 }).Value.Single();
			Assert.Equal(1, tender.Version);
			Assert.Equal(APP_FileStoreFolderTypeEnum.VersionSet, tender.FolderType);
			Assert.Equal(401, tender.ListID);
			Assert.Equal(2, field.FileStoreGetDistributionLists2().Value.Single(l => l.Name == "Subcontractors").FileCount);

			// Search: at least 3 characters; files of unreadable folders are not found.
			Assert.Equal("FlowFail", Assert.Throws<BaseClient.ServerException>(() => field.FileStoreSearch2("si", APP_FileStoreFolderTypeEnum.Files, 1001, false)).ResultCode);
			// "contract" matches files only in a folder the user cannot read, so nothing is
			// returned.
			Assert.Empty(field.FileStoreSearch2("contract", APP_FileStoreFolderTypeEnum.Files, 1001, false).Value.Files);
			Assert.Equal(new[] { 1 }, field.FileStoreSearch2("site plan", APP_FileStoreFolderTypeEnum.VersionSet, 401, true).Value.Files.Select(f => f.Version));
			Assert.Equal("PermissionFail", Assert.Throws<BaseClient.ServerException>(() => field.FileStoreGetFiles2(APP_FileStoreFolderTypeEnum.Files, 1004)).ResultCode);

			// Downloads: only with a user's auth, and not from unreadable folders.
			using (var http = new HttpClient())
			{
				var url = field.FileStoreGetFiles2(APP_FileStoreFolderTypeEnum.Files, 1003).Value.Single(f => f.Filename == "Rules check.pdf").DownloadURL2;
				// The URL has no query of its own, so the auth is appended with "?". Without it
				// the server answers 401; with it the exact uploaded bytes come back.
				Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync(url)).StatusCode);
				Assert.Equal(bytes, await http.GetByteArrayAsync(url + "?auth=" + user.Auth));
				// A file in an unreadable folder answers 404 even with a valid auth.
				Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("http://127.0.0.1:54799/files/5/Main%20contract.pdf?auth=" + user.Auth)).StatusCode);
			}
		}
	}
}
