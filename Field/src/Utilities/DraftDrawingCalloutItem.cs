/*
 * Builds a drawing callout for a draft. The callout uses a localized "Draft" label as its text,
 * the draft title as its detail, and a fixed draft color made fully opaque.
 */
using Common.Controls;
using Common.Utilities;
using Field.Service;
using Xamarin.Forms;

namespace Field.Utilities
{
    public class DraftDrawingCalloutItem : DrawingCalloutItem
    {
        public APP_Draft Draft;

        public DraftDrawingCalloutItem(APP_Draft draft)
        {
            Draft = draft;
            ID = draft.DraftID;
            Text = L.T("Draft");
            Detail = draft.Title;
            Icon = "RegistrationDot.png";
            TintColor = Color.FromUint(FieldUtilities.DraftColor | 0xFF000000);
            TypeID = draft.TypeID;
        }
    }
}
