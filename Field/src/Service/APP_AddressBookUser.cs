/*
 * One address book entry: the user key held both as a string UserGuid and as an int SiteUserID,
 * contact details and company, and flags for admin, active and project-responsible.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_AddressBookUser
    {
        public string UserGuid { get; set; }
        public int SiteUserID { get; set; }
        public bool IsAdmin { get; set; }

        public string Name { get; set; }
        public string Email { get; set; }

        public string Phone { get; set; }

        public string Company { get; set; }

        public bool Active { get; set; }

        public bool IsProjectResponsible { get; set; }

        public APP_AddressBookUser()
        {

        }
    }
}
