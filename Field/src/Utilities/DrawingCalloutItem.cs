using System.Windows.Input;
using Xamarin.Forms;

namespace Field.Utilities
{
    /// <summary>
    /// One row of a drawing's callout or bottom sheet: a registration, zone, room or drawing link
    /// near the tapped point. The subclasses fill it from their item.
    /// </summary>
    public class DrawingCalloutItem
    {
        /// <summary>
        /// The server ID of the item; 0 for items that exist only in the outbox or have no ID.
        /// </summary>
        public int ID;
        /// <summary>
        /// Set for outbox items and drawing links, which are matched by GUID rather than ID.
        /// </summary>
        public string Guid;
        public int TypeID;

        /// <summary>
        /// True for items built from an unsent outbox action: those are the ones that carry the
        /// action's GUID (a drawing link's GUID is the link's own ID).
        /// </summary>
        public bool IsOutboxItem => !string.IsNullOrEmpty(Guid) && !(this is DrawingLinkDrawingCalloutItem);

        public string Text;
        public string Detail;
        public string Icon;
        public string Thumbnail;
        public Color TintColor = Color.Default;

        /// <summary>
        /// The row's extra button; no button is shown while MoreCommand is null.
        /// </summary>
        public ICommand MoreCommand;
        public string MoreIcon = "More.png";
        public Color MoreIconTintColor = Color.Gray;
    }
}
