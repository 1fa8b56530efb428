/*
 * Details for one zone item on a drawing sheet: the zone name, counts of forms, tasks, files and
 * room properties, and a DRofusURL string.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_DrawingBottomSheetItemDetails
    {
        public string ZoneName { get; set; }
        public int FormsCount { get; set; }
        public int TasksCount { get; set; }
        public int FileCount { get; set; }
        public int RoomPropertiesCount { get; set; }
        public string DRofusURL { get; set; }
        public APP_DrawingBottomSheetItemDetails()
        {
        }
    }
}
