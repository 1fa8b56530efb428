namespace Common.Utilities
{
	/// <summary>
	/// How a file is shown: as an image (media, in a gallery), a video, a document, or not at all.
	/// </summary>
	public enum FileClass
	{
		Unknown = 0,
		Image,
		Video,
		Document,
		Media = Image
	}
}
