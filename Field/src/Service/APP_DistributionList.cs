/*
 * A distribution list with a name, description and ID, and a FileCount kept as a plain int rather
 * than counted here.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_DistributionList
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int ID { get; set; }

        public int FileCount { get; set; }
        public APP_DistributionList()
        {
        }
    }
}
