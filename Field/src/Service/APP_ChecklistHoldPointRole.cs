/*
 * Links a role to a hold point of a checklist type within a discipline, with flags for supervisor
 * role, whether the user holds the role and last hold point, plus a work package name.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ChecklistHoldPointRole
    {
        public int RoleID { get; set; }
        public int ChecklistTypeID { get; set; }
        public int HoldPointID { get; set; }
        public int DisciplineID { get; set; }
        public bool IsSuperVisorRole { get; set; }
        public bool IsUserOnRole { get; set; }
        public bool IsLastHoldPointRole { get; set; }
        public string WorkPackageName { get; set; }
        public APP_ChecklistHoldPointRole()
        {
        }
    }
}
