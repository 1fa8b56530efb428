/*
 * Watches the Finished event of four outboxes (task, checklist, control plan registration and
 * capture actions) and keeps a single push notification in step with their failed actions. Each
 * event starts a check on a background task. If any outbox is still updating, the check does
 * nothing. Otherwise it collects the failed actions and sends a notification when their set of
 * object GUIDs differs from the last set it notified about, or clears the notification when
 * nothing failed. The subscriptions made in the constructor last until Detach removes them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching.Synchronization;
using Field.Caching.Synchronization;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Field.Utilities
{
    /// <summary>
    /// Provides a simple way to listen to all Outbox related events in one go.
    /// 
    /// It automatically listens for Finished Outbox events and sends a push message notification if transactions failed.
    /// </summary>
    public class OutboxListener
    {
        /// <summary>
        /// Holds the XOR of the ObjectGuid hashes of the failed actions in the last notification
        /// that was sent. It is 0 until the first notification.
        /// </summary>
        private int OutboxHash = 0;

        /// <summary>
        /// Through these handlers the outbox instances keep references to this listener, so it
        /// stays reachable and keeps reacting until Detach is called.
        /// </summary>
        public OutboxListener()
        {
            Outbox<TaskAction>.Instance.Finished += OutboxOnFinished;
            Outbox<ChecklistAction>.Instance.Finished += OutboxOnFinished;
            Outbox<ControlPlanRegistrationAction>.Instance.Finished += OutboxOnFinished;
            Outbox<CaptureAction>.Instance.Finished += OutboxOnFinished;
        }

        private void OutboxOnFinished(object sender, EventArgs e)
        {
            // Task.Run moves the outbox queries off the thread that raised Finished, so the event
            // does not wait for them.
            Task.Run(() =>
            {
                // Don't run if any outbox is currently updating.
                if (IsAnyOutboxUpdating()) return;
                var hashComputed = HasAnyOutboxActionFailed();

                var anyFailed = hashComputed.hasAnyFailed;
                var hash = hashComputed.hash;
                
                // Notifies only for a new failed set. If the same actions are still failing, the
                // hash matches and no repeat notification is sent.
                if (anyFailed && hash != OutboxHash)
                {
                    OutboxHash = hash;
                    FieldPushNotifications.SendOutboxFailedNotification();
                } else if (!anyFailed)
                    FieldPushNotifications.ClearScheduledOrDeliveredOutboxNotification();
            });
        }

        private static bool IsAnyOutboxUpdating()
        {
            return Outbox<TaskAction>.Instance.Updating || 
                Outbox<ChecklistAction>.Instance.Updating || 
                Outbox<ControlPlanRegistrationAction>.Instance.Updating || 
                Outbox<CaptureAction>.Instance.Updating;
        }

        private static (bool hasAnyFailed, int hash) HasAnyOutboxActionFailed()
        {
            var taskActions = Outbox<TaskAction>.Instance.GetActions(a => a.Failed);
            var checklistActions = Outbox<ChecklistAction>.Instance.GetActions(a => a.Failed);
            var controlPlanRegistrationActions = Outbox<ControlPlanRegistrationAction>.Instance.GetActions(a => a.Failed);
            var captureActions = Outbox<CaptureAction>.Instance.GetActions(a => a.Failed);

            // When no outbox has a failed action, the method returns false with hash 0, and the
            // caller does not compare the hash in that case.
            if (taskActions.Count + checklistActions.Count + controlPlanRegistrationActions.Count + captureActions.Count == 0)
                return (false, 0);
            
            // XOR ignores order, so the same failed actions give the same hash no matter how the
            // outboxes list them.
            var hash = taskActions.Aggregate(0, (c, a) => c ^ a.ObjectGuid.GetHashCode());
            hash ^=  checklistActions.Aggregate(0, (c, a) => c ^ a.ObjectGuid.GetHashCode());
            hash ^=  controlPlanRegistrationActions.Aggregate(0, (c, a) => c ^ a.ObjectGuid.GetHashCode());
            hash ^=  captureActions.Aggregate(0, (c, a) => c ^ a.ObjectGuid.GetHashCode());
            
            return (true, hash);
        }

        public void Detach()
        {
            // Removes the handler from each outbox the constructor subscribed to. Removing a
            // handler that is not attached does nothing in C#.
            Outbox<TaskAction>.Instance.Finished -= OutboxOnFinished;
            Outbox<ChecklistAction>.Instance.Finished -= OutboxOnFinished;
            Outbox<ControlPlanRegistrationAction>.Instance.Finished -= OutboxOnFinished;
            Outbox<CaptureAction>.Instance.Finished -= OutboxOnFinished;
        }
    }
}
