/*
 * Reads the dRofus settings of the cached project to find room and article numbers on BIM elements
 * and to build report URLs from them. A room number comes from the room's own number or from a
 * named parameter, and an article number comes from a named element parameter. The URL builders
 * put the value, URL-encoded in windows-1252, into the report URL template from the settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BIMProxy;
using Common.Utilities;
using Field.Caching;
using static Field.Service.ProjectItem;

namespace Field.Utilities
{
    class DRofusUtilities
    {
        /// <summary>
        /// Returns true if dRofus is active on the project and if the DRofusSettings
        /// is not empty.
        /// </summary>
        public static bool IsDRofusActive
        {
            get
            {
                var project = ProjectCache.Instance.ProjectConfiguration.Project;
                // Both conditions must hold; a null project yields false, because a null compared
                // with true is false.
                return project?.DRofusActive == true && project?.DRofusSettings != null;
            }
        }

        public static string GetDRofusRoomNumber(ViewRoom room)
        {
            if (room == null || !IsDRofusActive)
                return null;

            var settings = ProjectCache.Instance.ProjectConfiguration.Project?.DRofusSettings;
            if (settings?.RoomField == null)
                return null;

            // The literal setting "Number" selects the room's built-in RoomNumber instead of a
            // parameter lookup.
            if (settings.RoomField == "Number") return room.RoomNumber;

            // Returns null when Parameters is null or no parameter has that name; when names
            // repeat, the first match wins.
            return room.Parameters?.FirstOrDefault(p => p.Name == settings.RoomField)?.Value;
        }

        public static string GetDRofusArticleNumber(List<ViewElementParameter> parameters)
        {
            var settings = ProjectCache.Instance.ProjectConfiguration.Project;
            if (settings == null ||
                !settings.DRofusActive ||
                settings.DRofusSettings == null ||
                parameters == null)
                return null;

            var articleField = settings.DRofusSettings.ArticleField;
            // The configured field name can arrive HTML-escaped, so "&amp;" is turned back into
            // "&" before the parameter names are compared.
            articleField = articleField.Replace("&amp;", "&");           


            return parameters.FirstOrDefault(p => p.Name == articleField)?.Value;
        }

        /// <summary>
        /// Reads the project's dRofus settings directly, so it relies on them being loaded. The
        /// ViewRoom overload ensures this, because GetDRofusRoomNumber returns null when dRofus is
        /// inactive.
        /// </summary>
        public static string GetDRofusRoomURL(string number)
        {
            return string.Format(ProjectCache.Instance.ProjectConfiguration.Project.DRofusSettings.RoomReportURL, Encode(number));
        }

        public static string GetDRofusRoomURL(ViewRoom room)
        {
            var number = GetDRofusRoomNumber(room);
            if (number == null) return null;
            return GetDRofusRoomURL(number);
        }

        public static string GetDRofusArticleURL(string articleNumber)
        {
            // Returns an empty string for a null or empty number, whereas the room URL overload
            // returns null.
            if (string.IsNullOrEmpty(articleNumber))
            {
                return string.Empty;
            }
                
            return string.Format(ProjectCache.Instance.ProjectConfiguration.Project.DRofusSettings.ArticleReportURL, Encode(articleNumber));
        }

        /// <summary>
        /// Encodes with windows-1252, so a space becomes "+"; for example, "A 1" becomes "A+1". If
        /// encoding throws, the error is reported and the input is returned unencoded.
        /// </summary>
        private static string Encode(string s)
        {
            try
            {
                s = HttpUtility.UrlEncode(s, System.Text.Encoding.GetEncoding("windows-1252"));
            }
            catch (System.Exception ex) {
                CalbedexUtil.ReportError(ex);
            }

            return s;
        }
    }
}
