/*
 * Queues a quick-field edit for synchronization. Process sends only the field's ID and subject to
 * the field service and raises the base-class success or failure event from the callbacks.
 */
using Field.Services;
namespace Field.Caching.Synchronization
{
    public class QuickFieldAction : Common.Caching.Synchronization.SyncAction<Service.ViewQuickField>
    {
        public QuickFieldAction()
        {
        }
        public QuickFieldAction(Service.ViewQuickField quickField)
        {
            Data = quickField;
            ObjectID = quickField.ID;
        }

        public override void Process()
        {
            // The service is built for the current WS.ProjectID, because this action stores no
            // project of its own.
            var service = WS.GetFieldService(Auth, WS.ProjectID);
            service.BeginUpdateQuickField2(
           Data.ID,
           Data.Subject,
           (ex, x) => DispatchProcessFailedEvent(ex),
           (r) => DispatchProcessSucceededEvent());
        }
    }
}
