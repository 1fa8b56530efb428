/*
 * Picks and loads the app's interface language. Language codes from the device or the project are
 * mapped onto one of the supported language IDs. LoadLanguage first tries a language file saved
 * from the server, then falls back to an embedded file joined with rows from a shared static
 * table. The user's settings from a project response decide whether the project language or the
 * user's own language is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Field.Service;

namespace Field.Utilities
{
    public class FieldLanguageUtilities
    {
        public const string DEFAULT_LANGUAGE = "en-us";

        /// <summary>
        /// Each read builds a new list sorted by display name, so a caller can change the list it
        /// gets without affecting other callers.
        /// </summary>
        public static List<Translation> Translations
        {
            get
            {
                return (new List<Translation>
                {
                    new Translation { CountryKey = "DK", LanguageID = "da-dk", LanguageName = "Danish" },
                    new Translation { CountryKey = "NL", LanguageID = "nl-nl", LanguageName = "Dutch" },
                    new Translation { CountryKey = "US", LanguageID = DEFAULT_LANGUAGE, LanguageName = "English" },
                    new Translation { CountryKey = "FI", LanguageID = "fi-fi", LanguageName = "Finnish" },
                    new Translation { CountryKey = "FR", LanguageID = "fr-fr", LanguageName = "French" },
                    new Translation { CountryKey = "DE", LanguageID = "de-de", LanguageName = "German" },
                    new Translation { CountryKey = "LT", LanguageID = "lt-lt", LanguageName = "Lithuanian" },
                    new Translation { CountryKey = "NO", LanguageID = "nb-no", LanguageName = "Norwegian" },
                    new Translation { CountryKey = "BR", LanguageID = "pt-br", LanguageName = "Portuguese (Brazil)" },
                    new Translation { CountryKey = "SE", LanguageID = "sv-se", LanguageName = "Swedish" },
                    new Translation { CountryKey = "ES", LanguageID = "es-es", LanguageName = "Spanish" }
                }).OrderBy(x => x.LanguageName.Pad10()).ToList();
            }
        }

        public static void LoadLanguage(string languageID)
        {
            try
            {
                // Lower-cases the ID and turns null or whitespace into en-us before either load
                // path runs.
                languageID = languageID?.ToLower();
                languageID = string.IsNullOrWhiteSpace(languageID) ? DEFAULT_LANGUAGE : languageID;

                if (!Language.TryLoadFromSavedLanguageFile(languageID))
                {
                    LoadlanguageFromEmbeddedFile(languageID);
                }
            }
            catch (Exception ex)
            {
                // Any failure on either path, such as a missing embedded resource, is reported
                // here and not rethrown.
                CalbedexUtil.ReportError(ex);
            }
        }

        public static void LoadLanguageForDevice()
        {
            LoadLanguage(GetLanguageID(DependencyServiceFactory.AppUtils.GetDeviceLanguage()));
        }

        public static string GetLanguageID(string lang)
        {
            if (string.IsNullOrWhiteSpace(lang)) return DEFAULT_LANGUAGE;
            
            string keyLang = lang.ToLower();
            // Only the first two letters are compared; for example, "DA-dk" becomes "da", and a
            // one-letter code is kept whole.
            if (keyLang.Length >= 2)
            {
                keyLang = keyLang.Substring(0, 2);
            }

            // Picks the first supported ID that starts with the prefix, so "pt" gives "pt-br"; a
            // prefix with no match, such as "zh", gives en-us.
            var languageID = Translations.FirstOrDefault(x => x.LanguageID.StartsWith(keyLang))?.LanguageID ?? DEFAULT_LANGUAGE;

            return languageID;
        }

        public static string GetPreferredLanguage(string projectLanguage)
        {
            // The en-us default only applies when the project language is used; otherwise
            // UserLanguageID is returned as stored, even if it is empty.
            projectLanguage = string.IsNullOrWhiteSpace(projectLanguage) ? DEFAULT_LANGUAGE : projectLanguage;
            return UserData.UseProjectLanguage ? projectLanguage : UserData.UserLanguageID;
        }

        /// <summary>
        /// Saves the user's language settings first, because GetPreferredLanguage reads them to
        /// decide the ID under which the server's language file is stored.
        /// </summary>
        public static void UpdateUserLanguageData(ResponseProject2 r)
        {
            UserData.UseProjectLanguage = r.UseProjectLanguage;
            UserData.UserLanguageID = r.UserLanguageID;
            UserData.SaveSettings();
            
            if (!string.IsNullOrWhiteSpace(r.Project.LanguageID))
                Language.SaveLanguageFile(GetPreferredLanguage(r.Project.LanguageID), r.LanguageFile);
        }

        /// <summary>
        /// Same steps as the response overload, with each value passed in; no file is saved when
        /// languageID is blank.
        /// </summary>
        public static void UpdateUserLanguageData(bool useProjectLanguage, String userLanguageID, String languageID, String languageFile)
        {
            UserData.UseProjectLanguage = useProjectLanguage;
            UserData.UserLanguageID = userLanguageID;
            UserData.SaveSettings();

            if (!string.IsNullOrWhiteSpace(languageID))
                Language.SaveLanguageFile(GetPreferredLanguage(languageID), languageFile);
        }

        private static void LoadlanguageFromEmbeddedFile(string languageID)
        {
            // For example, "da-dk" resolves to "Field.Resources.LanguageFiles.da-dk.txt".
            string path = GetFieldResourcePath(languageID + ".txt");
            string s = Language.GetEmbeddedResourceContent(typeof(FieldLanguageUtilities), path);
            string staticValues = GetStaticValueForLanguage(languageID);
            
            // Trailing whitespace is trimmed and one newline is added, so the static rows start on
            // their own line.
            string languageFileContent = s.TrimEnd(null) + "\n" + staticValues;
            Language.LoadFromString(languageID, languageFileContent);
        }

        /// <summary>
        /// Obtains the content of the static language file and transforms it into tab-separated key/value lines for the given language.
        /// </summary>
        /// <param name="langID">The specific language part of the static file to fetch</param>
        /// <returns>A string containing key-value language pairs, one per line</returns>
        private static string GetStaticValueForLanguage(string langID)
        {
            // The static file is tab-separated. Its first line is a header of column names, and
            // each later row holds a key, the English text, and then one column per language.
            string[] file = Language.GetEmbeddedResourceContent(typeof(FieldLanguageUtilities), GetFieldResourcePath("static.txt"))
                .Replace("\r\n", "\n")
                .Split('\n');
            
            string ret = string.Empty;
            var languages = new List<string>();
            for (int i = 0; i < file.Length; i++)
            {
                string line = file[i];
                if (i == 0)
                {
                    languages = line.Split('\t').ToList();
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(line))
                {
                    // For example, with the header "Key\tEnglish\tda-dk" and the row
                    // "Save\tSave\tGem", da-dk gets index 2 and yields "Gem". A language missing
                    // from the header gets index -1, so ElementAtOrDefault returns null and the
                    // English "Save" is used.
                    int langIndex = languages.IndexOf(langID);

                    var items = line.Split('\t').ToList();
                    string translation = items.ElementAtOrDefault(langIndex);

                    string key = items[0];
                    string translationEn = items[1];
                    string languageValue = string.IsNullOrWhiteSpace(translation) ? translationEn : translation;
                    ret += key + "\t" + languageValue + "\n";
                }
            }
            return ret;
        }

        private static string GetFieldResourcePath(string fileNameWithExtension)
        {
            return "Field.Resources.LanguageFiles." + fileNameWithExtension;
        }
    }

    /// <summary>
    /// Describes one supported language: its display name, its lower-case language ID and its
    /// country key.
    /// </summary>
    public class Translation
    {
        public string LanguageName { get; set; }
        public string LanguageID { get; set; }
        public string CountryKey { get; set; }
    }
}
