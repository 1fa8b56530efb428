// Stand-in server: what a drawing's QR code tells. The code printed on a drawing links to the
// version of the file it was printed from, <server>/qr/drawing/<upload ID>; the answer says whether
// that is still the file's newest version, which the newest is, and whether the user may open it.
using System;
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		ResponseAPP_DrawingQRInfo GetQRDrawingInfo(Request r)
		{
			var url = r.Arg<string>("url");
			lock (_store.FileStoreLock)
			{
				var files = _store.FileStore.Files;
				var scanned = Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.AbsolutePath.StartsWith("/qr/drawing/")
					&& int.TryParse(uri.Segments.Last(), out var uploadID) ? files.FirstOrDefault(f => f.UploadID == uploadID) : null;
				if (scanned == null)
					throw new CommandException("InvalidUserInput", "The QR code is not one of a drawing.");
				var latest = files.Where(f => f.AssetMasterID == scanned.AssetMasterID).OrderByDescending(f => f.Version).First();
				return new ResponseAPP_DrawingQRInfo
				{
					Value = new APP_DrawingQRInfo
					{
						IsLatest = latest == scanned, FileName = latest.Filename, LatestUploadID = latest.UploadID, LatestDrawingID = latest.DrawingID,
						LatestUploadDate = latest.Uploaded, ProjectID = latest.ProjectID, HasProjectAccess = _store.ProjectsOf(r.User).Any(p => p.ID == latest.ProjectID)
					}
				};
			}
		}
	}
}
