/*
 * A named saved task filter that points to a view by ViewID.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_CustomTaskFilter
    {
        public string Name { get; set; }

        public int ViewID { get; set; }
        public APP_CustomTaskFilter()
        {
        }
    }
}
