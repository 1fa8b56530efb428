namespace Common.Utilities
{
	/// <summary>
	/// The kind of a file, as told by its extension, and the kinds of photo files the app makes.
	/// JPEG and PNG files are images (IMG); a PDF is the document kind the app opens itself.
	/// </summary>
	public enum FileType
	{
		None = 0,
		Image,
		GIF,
		Video,
		PDF,
		Image3D,
		Point3D,

		/// <summary>A signature drawn in the app, kept as a PNG with transparency.</summary>
		Signature,

		/// <summary>A photo of a control plan registration, kept as a JPEG.</summary>
		ControlPlanRegistrationJpg,

		// Other names the callers use for the same kinds.
		UNKNOWN = None,
		IMG = Image,
		JPEG = Image,
		PNG = Image,
		JpgImage = Image,
		Document = PDF
	}
}
