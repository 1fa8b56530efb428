namespace Common.Utilities
{
	/// <summary>
	/// Translation of the app's texts through the loaded Language.
	/// </summary>
	public static class L
	{
		/// <summary>
		/// The translation of text in the loaded language. A second text is the one to look up
		/// when the first has none (or, when neither is translated, the text shown); without
		/// any translation the text itself is returned.
		/// </summary>
		public static string T(string text, string key = null)
		{
			return Language.Translate(text, key);
		}

		/// <summary>
		/// Marks a text that has no translation yet; it is shown as written.
		/// </summary>
		public static string UT(string text)
		{
			return text;
		}
	}
}
