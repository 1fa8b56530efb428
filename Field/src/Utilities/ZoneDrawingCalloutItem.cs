/*
 * Defines three drawing callouts: a zone labeled with its layer, a room taken from a BIM
 * selection, and a capture built from a cached item or an outbox action. Zone and room callouts
 * use the square icon and set no ID. Capture callouts can also get a green "Add" more button when
 * the capture type allows it.
 */
using Common.Controls;
using Common.Utilities;
using Field.Service;
using Xamarin.Forms;

namespace Field.Utilities
{
    public class ZoneDrawingCalloutItem : DrawingCalloutItem
    {
        public APP_DrawingBottomSheetItemDetails ItemDetails;
        public APP_Zone Zone { get; }

        public ZoneDrawingCalloutItem(APP_Zone zone, APP_ZoneLayer layer)
        {
            // No ID is set, so the callout keeps the base class's default ID and is told apart
            // through Zone.
            Zone = zone;

            Text = zone.Name;
            Detail = layer.Name;
            Icon = "Square.png";
            TintColor = Color.FromUint(zone.Color | 0xFF000000);
        }
    }

    public class RoomDrawingCalloutItem : DrawingCalloutItem
    {
        public Models.BimSelection Selection;

        public RoomDrawingCalloutItem(Models.BimSelection selection)
        {
            Selection = selection;
            // A null selection, room or display name leaves the text null instead of throwing.
            Text = selection?.Room?.DisplayName?.Trim();
            Icon = "Square.png";
            TintColor = Common.Utilities.CalbedexUtil.CalbedexGreenColor;
        }
    }

    public class CaptureDrawingCalloutItem : DrawingCalloutItem
    {
        public APP_CaptureCompactItem CompactItem { get; set; }
        public CaptureTypeEnum CaptureType { get; set; }

        public CaptureDrawingCalloutItem(APP_CaptureCompactItem captureCompactItem, System.Func<DrawingCalloutItem, System.Windows.Input.ICommand> moreCommand)
        {
            CompactItem = captureCompactItem;
            // CaptureType must be set before SetupMoreButton runs, because that method decides on
            // the button from it.
            CaptureType = captureCompactItem.Type;
            
            ID = captureCompactItem.ID;
            Text = captureCompactItem.Name;
            Icon = "RegistrationDot.png";
            TintColor = Color.FromUint(FieldUtilities.CaptureSignColor | 0xFF000000);
            SetupMoreButton(moreCommand(this));
        }

        public CaptureDrawingCalloutItem(Caching.Synchronization.CaptureAction action, System.Func<DrawingCalloutItem, System.Windows.Input.ICommand> moreCommand)
        {
            ID = action.ObjectID;
            // An action whose ObjectID is 0 gets the suffix; for example, "Scan" becomes "Scan
            // (new)".
            Text = action.ObjectID != 0 ? action.Data.Name : $"{action.Data.Name} ({L.T("new")})";
            CaptureType = action.Type;
            Icon = "RegistrationUnsent.png";
            Guid = action.ObjectGuid;
            
            // Legacy outbox actions never get a more button.
            if (!action.IsLegacyAction)
            {
                SetupMoreButton(moreCommand(this));
            }
        }

        private void SetupMoreButton(System.Windows.Input.ICommand moreCommand)
        {
            // Photo captures get no button, and neither does any capture when the user lacks write
            // access to Image360 captures. For example, a non-photo capture gets the Add button
            // only with Image360 write access.
            if (CaptureType == CaptureTypeEnum.Photo || CaptureUtilities.GetAccessLevel(CaptureTypeEnum.Image360) != APP_CaptureAccessLevelEnum.WriteAccess)
                return;

            MoreCommand = moreCommand;
            MoreIconTintColor = CalbedexUtil.CalbedexDarkGreenColor;
            MoreIcon = "Add.png";
        }
    }
}
