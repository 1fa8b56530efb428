using System.Linq;
using Common.Models;
using Field.Service;

namespace Field.Utilities
{
	public static class PostControlPlanExtensions
	{
		public const string DataRecoveryDocumentFileGuidKey = "AppDocumentFileGuid";

		/// <summary>
		/// With includeData false only the name and metadata are sent, and the recovery key is
		/// still stamped.
		/// </summary>
		public static PostImage ToPostImage(this DocumentFile document, bool includeData = true)
		{
			var photo = new PostImage
			{
				FileName = "photo" + document.FileExtension,
				Data = includeData ? document.FileBytes : null,
				Metadata = document.Metadata
					.Select(exif => new KeyValue { Key = exif.Key, Value = exif.Value })
					.ToList()
			};

			// SingleOrDefault throws if the metadata already holds the key more than once, so at
			// most one earlier entry is expected.
			var currentRecoveryDocumentFileGuidKeyValue = photo.Metadata.SingleOrDefault(x => x.Key == DataRecoveryDocumentFileGuidKey);
			if (currentRecoveryDocumentFileGuidKeyValue is not null)
			{
				// In case a duplicate key is added for some unexpected reason,
				// we update the previously added value to avoid "an item with the same key has already been added"-errors later on when serializing the metadata list to a dictionary.
				currentRecoveryDocumentFileGuidKeyValue.Value = document.Guid;
			}
			else
			{
				// This key lets an uploaded image be traced back to its local document via
				// GetRecoveryDocumentFileGuid.
				photo.Metadata.Add(new KeyValue { Key = DataRecoveryDocumentFileGuidKey, Value = document.Guid });
			}

			return photo;
		}

		public static string? GetRecoveryDocumentFileGuid(this PostImage postImage)
	   => postImage.Metadata?.FirstOrDefault(x => x.Key == DataRecoveryDocumentFileGuidKey)?.Value;
	}
}
