/*
 * Builds a drawing callout for a task action in the outbox. The callout uses the unsent icon and
 * the action's object Guid, and it adds "(new)" only when ObjectID is 0.
 */
using Common.Controls;
using Common.Utilities;
using Field.Caching.Synchronization;

namespace Field.Utilities
{
    public class TaskOutboxDrawingCalloutItem : DrawingCalloutItem
    {
        public TaskOutboxDrawingCalloutItem(TaskAction action)
        {
            ID = action.ObjectID;
            Text = action.IdentificationField + (action.ObjectID == 0 ? " (" + L.T("new") + ")" : string.Empty);
            Detail = action.Title;
            Icon = "RegistrationUnsent.png";
            Guid = action.ObjectGuid;
            TypeID = action.TypeID;
        }
    }
}
