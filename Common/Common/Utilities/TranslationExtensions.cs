namespace Common.Utilities
{
	public static class TranslationExtensions
	{
		/// <summary>
		/// The text translated, as L.T: "Cancel".T().
		/// </summary>
		public static string T(this string text, string key = null)
		{
			return L.T(text, key);
		}
	}
}
