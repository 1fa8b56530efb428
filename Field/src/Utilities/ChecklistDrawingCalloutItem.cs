/*
 * Builds a drawing callout for a checklist, either from a cached checklist or from an outbox
 * action that has not been sent. Each constructor fills the base callout's ID, text, detail, icon
 * and type; only the cached form sets a tint and the planned flag.
 */
using System;
using Common.Controls;
using Common.Utilities;
using Field.Caching.Synchronization;
using Field.Service;
using Xamarin.Forms;

namespace Field.Utilities
{
    public class ChecklistDrawingCalloutItem : DrawingCalloutItem
    {
        public bool IsPlanned;
        public ChecklistCompactItem Checklist;
        public ChecklistDrawingCalloutItem(ChecklistCompactItem checklist)
        {
            ID = checklist.ID;
            Text = checklist.Title;
            Detail = checklist.Detail;
            Icon = "RegistrationDot.png";
            TypeID = checklist.TypeID;
            // ORing with 0xFF000000 sets the alpha byte to full, so a stored color such as
            // 0x3366CC becomes the opaque ARGB value 0xFF3366CC.
            TintColor = Color.FromUint(checklist.StatusColor | 0xFF000000);
            IsPlanned = checklist.Status == ChecklistStatusEnum.Planned;
            Checklist = checklist;
        }

        public ChecklistDrawingCalloutItem(ChecklistAction action)
        {
            ID = action.ObjectID;
            // An outbox checklist always gets the localized "(new)" suffix and keeps its object
            // Guid, and it gets no tint color.
            Text = action.IdentificationField + " (" + L.T("new") + ")";
            Detail = action.Detail;
            Icon = "RegistrationUnsent.png";
            TypeID = action.TypeID;
            Guid = action.ObjectGuid;
        }
    }
}
