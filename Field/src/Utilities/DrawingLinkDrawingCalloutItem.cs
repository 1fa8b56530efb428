/*
 * Builds a drawing callout that links to another drawing, using its thumbnail and taking the
 * link's external ID as the callout Guid.
 */
using Common.Controls;
using Field.Service;

namespace Field.Utilities
{
    public class DrawingLinkDrawingCalloutItem : DrawingCalloutItem
    {
        public APP_DrawingLink DrawingLink;

        public DrawingLinkDrawingCalloutItem(APP_DrawingLink link)
        {
            // When the link has a name, the name is the text and the drawing name is the detail;
            // otherwise the drawing name is the text and there is no detail.
            var hasLinkName = !string.IsNullOrEmpty(link.Name);
            ID = link.DrawingID;
            Text = hasLinkName ? link.Name : link.DrawingName;
            Detail = hasLinkName ? link.DrawingName : null;
            Thumbnail = link.Thumbnail;
            Guid = link.LinkExternalID;
            DrawingLink = link;
        }
    }
}
