/*
 * Display model for one activity row. It copies the title and stage index and turns the service's
 * status colour into an opaque Xamarin colour.
 */
using Field.Service;
using Xamarin.Forms;

namespace Field.ViewModels
{
    public class ActivityItem
    {
        public string Title { get; set; }
        public int StageNumber { get; set; }
        public Color StatusColour { get; set; }

        public ActivityItem()
        {
        }

        public ActivityItem(APP_ActivityItem activity)
        {
            Title = activity.Title;
            StageNumber = activity.StageIndex;
            // The OR sets the alpha byte to full, so 0x00FF0000 becomes 0xFFFF0000, which is
            // opaque red.
            StatusColour = Color.FromUint(activity.StatusColor | 0xff000000);
        }
    }
}
