/*
 * A named link to a building part, carried as an ID and Name pair.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_BuildingPartLink
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public APP_BuildingPartLink()
        {
        }
    }
}
