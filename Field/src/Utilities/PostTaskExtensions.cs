/*
 * Extension helpers for outgoing tasks: one gives a task fresh identifiers, the other turns a
 * stored document file into the photo record sent with a task, with the file bytes optionally left
 * out.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Common.Models;
using Common.Utilities;
using Field.Service;

namespace Field.Utilities
{
	public static class PostTaskExtensions
	{
		public const string DataRecoveryDocumentFileGuidKey = "AppDocumentFileGuid";

		public static void SetGuids(this PostTask task)
		{
			task.Guid = System.Guid.NewGuid().ToString();
			task.DraftGuid = System.Guid.NewGuid().ToString();
		}

		public static PostTaskPhoto ToPostPhoto(this DocumentFile d, bool includeData = true)
		{
			var taskPhoto = new PostTaskPhoto
			{
				Data = includeData ? d.FileBytes : null,
				Extension = d.FileExtensionWithoutDot,
				Metadata = d.Metadata?.Select(e => new KeyValue { Key = e.Key, Value = e.Value })?.ToList() ?? new List<KeyValue>(),
				FileName = d.IsImage ? string.Empty : d.Caption,
				UploadID = d.Data as int?,
			};
			return taskPhoto;
		}
	}
}
