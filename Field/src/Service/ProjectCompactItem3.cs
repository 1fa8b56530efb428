/*
 * Holds a compact view of one project: its ID, name, language, site user and rights IDs, and a set
 * of status flags.
 */
using System.Reflection;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ProjectCompactItem3 {

        public int ID { get; set; }

        public int SiteUserID { get; set; }

        public int SiteRightsID { get; set; }

        public string Name { get; set; }

        public string LanguageID { get; set; }

        /// <summary>
        /// Each boolean here reads false when unset, so a missing value looks the same as a plain
        /// no.
        /// </summary>
        public bool IsFavorited { get; set; }

        public bool IsInvitation { get; set; }

        public bool Blocked { get; set; }

        public bool HasModuleFreeBim { get; set; }

        public bool IsInfrastructure { get; set; }

        public bool IsOwnerPortalUser { get; set; }

    }
}
