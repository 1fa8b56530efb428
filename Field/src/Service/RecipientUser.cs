/*
 * Identifies one recipient by site user ID, with name, email and company held as plain strings.
 */
using System.Reflection;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class RecipientUser {

        public int SiteUserID { get; set; }


        public string Name { get; set; }


        public string Email { get; set; }

        public string Company { get; set; }
    }
}
