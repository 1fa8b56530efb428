namespace Common.Models
{
	/// <summary>
	/// A file attached to a report entry.
	/// </summary>
	public class ReportAttachment
	{
		public string Title { get; set; }

		public string FileURL { get; set; }

		public string ThumbnailURL { get; set; }

		/// <summary>
		/// Set when the file lies in the file store.
		/// </summary>
		public int? FileStoreUploadID { get; set; }

		public bool NewVersionAvailable { get; set; }

		public string NewVersionFileURL { get; set; }
	}
}
