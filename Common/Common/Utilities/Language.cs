using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.DependencyServices;

namespace Common.Utilities
{
	/// <summary>
	/// The loaded language: its translations, read from "key&lt;tab&gt;text" lines, of an embedded
	/// file or of a file the server sent that is saved under the app's data folder.
	/// </summary>
	public static class Language
	{
		static readonly object Sync = new object();
		static Dictionary<string, string> translations = new Dictionary<string, string>();
		static readonly HashSet<string> untranslatedKeys = new HashSet<string>();

		/// <summary>The ID (e.g. "da-dk") of the loaded language; null before one is loaded.</summary>
		public static string LanguageID { get; private set; }

		/// <summary>Shows the keys instead of the texts, to find where a text comes from.</summary>
		public static bool ShowTranslationKeys { get; set; }

		/// <summary>Shows every text twice, to try the screens with longer texts.</summary>
		public static bool ShowDoubleText { get; set; }

		static string LanguageFolder => Path.Combine(DependencyServiceFactory.FileSystem.RootFolderPath, "Languages");

		static string LanguageFilePath(string languageID) => Path.Combine(LanguageFolder, languageID.ToLowerInvariant() + ".txt");

		internal static string Translate(string text, string key)
		{
			if (text == null && key == null)
				return null;

			string result;
			lock (Sync)
			{
				if ((text == null || !translations.TryGetValue(text, out result)) &&
				    (key == null || !translations.TryGetValue(key, out result)))
				{
					untranslatedKeys.Add(text ?? key);
					result = key ?? text;
				}
			}

			if (ShowTranslationKeys)
				return text ?? key;
			if (ShowDoubleText)
				return result + " " + result;
			return result;
		}

		/// <summary>
		/// The text for a count: with two texts the first is for 1 and the second for any other
		/// count; with three the first is for 0. "{0}" in a text is replaced by the count.
		/// </summary>
		public static string TranslateNumber(int count, params string[] texts)
		{
			string text;
			if (texts.Length >= 3)
				text = count == 0 ? texts[0] : count == 1 ? texts[1] : texts[2];
			else
				text = count == 1 ? texts[0] : texts[texts.Length - 1];
			return string.Format(L.T(text), count);
		}

		public static void LoadFromString(string languageID, string content)
		{
			var loaded = new Dictionary<string, string>();
			foreach (var line in (content ?? "").Replace("\r\n", "\n").Split('\n'))
			{
				var tab = line.IndexOf('\t');
				if (tab <= 0)
					continue;
				loaded[line.Substring(0, tab)] = FixNewLines(line.Substring(tab + 1));
			}

			lock (Sync)
			{
				translations = loaded;
				untranslatedKeys.Clear();
				LanguageID = languageID;
			}
		}

		/// <summary>
		/// Saves a language file the server sent, to load it later by TryLoadFromSavedLanguageFile.
		/// </summary>
		public static void SaveLanguageFile(string languageID, string content)
		{
			if (string.IsNullOrWhiteSpace(languageID) || string.IsNullOrWhiteSpace(content))
				return;
			Directory.CreateDirectory(LanguageFolder);
			File.WriteAllText(LanguageFilePath(languageID), content);
		}

		public static bool TryLoadFromSavedLanguageFile(string languageID)
		{
			if (string.IsNullOrWhiteSpace(languageID))
				return false;
			var path = LanguageFilePath(languageID);
			if (!File.Exists(path))
				return false;
			LoadFromString(languageID, File.ReadAllText(path));
			return true;
		}

		public static void ClearCachedLanguageFiles()
		{
			if (Directory.Exists(LanguageFolder))
				Directory.Delete(LanguageFolder, true);
		}

		/// <summary>
		/// The text of a resource embedded in the assembly of the given type; empty when there is none.
		/// </summary>
		public static string GetEmbeddedResourceContent(Type type, string resourceName)
		{
			using (var stream = type.GetTypeInfo().Assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
					return string.Empty;
				using (var reader = new StreamReader(stream))
					return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Turns the "\n" written in language files and server messages into line breaks.
		/// </summary>
		public static string FixNewLines(string text)
		{
			return text?.Replace("\\r\\n", "\n").Replace("\\n", "\n");
		}

		/// <summary>
		/// The texts asked for since the language was loaded that it has no translation of, one a line.
		/// </summary>
		public static string GetUnstranslatedKeysString()
		{
			lock (Sync)
				return string.Join("\n", untranslatedKeys.OrderBy(k => k, StringComparer.Ordinal));
		}
	}
}
