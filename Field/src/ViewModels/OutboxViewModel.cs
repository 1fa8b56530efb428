/*
 * Builds the outbox screen by reading pending actions from four singleton outboxes (tasks,
 * checklists, control-plan registrations and captures). Each action is wrapped in an OutboxItem
 * that carries display text, a status icon and a busy flag, and the items are grouped by kind into
 * a searchable list. The constructor fires all outboxes, builds the list and then subscribes to
 * each outbox's Changed event, so any change rebuilds the whole list; DisposeViewModel must run to
 * drop those subscriptions. Tapping an item resolves an editing page through GetPage. The action
 * sheet offers delete for every kind and, for tasks only, moving the task back to drafts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Service;
using Field.Utilities;
using Field.Views;
using Common.Annotations;
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Controls;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;
using Task=Field.Caching.Synchronization.TaskAction;

namespace Field.ViewModels
{
    /// <summary>
    /// Grouped, searchable list of OutboxItem built from the four outboxes; search filtering and
    /// ordering come from the overrides below.
    /// </summary>
    public class OutboxViewModel : ViewModelSearchable<OutboxViewModel.OutboxItem>
    {
        public OutboxViewModel()
        {
            PageTitle = L.T("Outbox");
            PullToRefreshCommand = new ClickCommand(ExecutePullToRefresh);

            // Outboxes are fired before the list is built, so items already being processed show
            // their sending state on first display.
            Fire();
            UpdateList();
            UpdateStatus();

            // The outboxes are singletons and hold these handlers, so this view model stays
            // reachable and keeps rebuilding until DisposeViewModel unsubscribes them.
            Outbox<Task>.Instance.Changed += TaskOutbox_Changed;
            Outbox<ChecklistAction>.Instance.Changed += ChecklistOutbox_Changed;
            Outbox<ControlPlanRegistrationAction>.Instance.Changed += ControlPlanRegistrationOutbox_Changed;
            Outbox<CaptureAction>.Instance.Changed += CaptureOutbox_Changed;
        }

        /// <summary>
        /// Update runs synchronously and clears IsPullingToRefresh before returning, so the refresh
        /// indicator stops as soon as the list is rebuilt.
        /// </summary>
        private void ExecutePullToRefresh()
        {
            IsPullingToRefresh = true;
            Update();
        }

        public void Update()
        {
            Fire();
            UpdateList();
            IsPullingToRefresh = false;
        }

        /// <summary>
        /// Rebuilds the whole collection from the outboxes on each call rather than patching it, so
        /// it is also the handler for every Changed event.
        /// </summary>
        protected void UpdateList()
        {
            IsBusy = false;

            // Draft tasks stay in the task outbox but are filtered out here; MoveToDrafts relies
            // on this to make a task disappear from the list.
            var tasks = Outbox<Task>.Instance.GetProjectActions().Where(x=>x.IsDraft == false)
                .Select(action => new TaskOutboxItem(action));
            var checklists = Outbox<ChecklistAction>.Instance.GetProjectActions()
                .Select(action => new ChecklistOutboxItem(action));
            var cpRegistrations = Outbox<ControlPlanRegistrationAction>.Instance.GetProjectActions()
                .Select(action => new ControlPlanRegistrationOutboxItem(action));
            var captures = Outbox<CaptureAction>.Instance.GetProjectActions()
                .Select(action => new CaptureOutboxItem(action));

            // Group order is fixed as Tasks, Checklists, Registrations, Photos, whatever the
            // counts.
            var groups = new List<ItemGroup>
            {
                new ItemGroup(tasks){Name = L.T("Tasks")},
                new ItemGroup(checklists){Name = L.T("Checklists")},
                new ItemGroup(cpRegistrations){Name = L.T("Registrations")},
                new ItemGroup(captures){Name = L.T("Photos")},
            };
            // Empty groups are dropped so no header appears for a kind with no items; with only
            // two captures pending, the list shows a single Photos group.
            groups.RemoveAll(l => !l.Any());
            SetCollectionFromList(groups);

            // Runs after the collection is replaced so NoData reflects the new item count.
            UpdateStatus();
        }

        protected void Fire()
        {
            RegistrationUtilities.FireAllOutboxes(true);
        }

        protected void UpdateStatus()
        {
            NoDataText = L.T("Outbox is empty");

            NoData = GetItemCount() == 0;

            IsBusy = false;
            SetStatusChanged();
        }

        /// <summary>
        /// Matches search words against the shown name, status text and error message, so the
        /// localized "Failed to send" text can be found by searching for it.
        /// </summary>
        protected override bool IncludeItem(string searchString, OutboxItem item)
        {
            return CalbedexUtil.ContainsWords(searchString, item.Name, item.Status, item.Error);
        }

        protected override string GetOrderByString(OutboxItem item)
        {
            return item.Name;
        }

        /// <summary>
        /// Returns the page to open plus an error title and message; a null page tells the caller
        /// not to navigate and to show the two strings instead. An unrecognized subclass throws.
        /// </summary>
        public (Page,string,string) GetPage(OutboxItem item)
        {
            return item switch
            {
                TaskOutboxItem task => GetPage(task),
                ChecklistOutboxItem checklist => GetPage(checklist),
                ControlPlanRegistrationOutboxItem controlPlanRegistration => GetPage(controlPlanRegistration),
                CaptureOutboxItem capture => GetPage(capture),
                _ => throw new Exception("Unrecognized outbox type"),
            };
        }

        public override void DisposeViewModel()
        {
            Outbox<Task>.Instance.Changed -= TaskOutbox_Changed;
            Outbox<ChecklistAction>.Instance.Changed -= ChecklistOutbox_Changed;
            Outbox<ControlPlanRegistrationAction>.Instance.Changed -= ControlPlanRegistrationOutbox_Changed;
            Outbox<CaptureAction>.Instance.Changed -= CaptureOutbox_Changed;
        }

        #region - Action sheet -

        /// <summary>
        /// The item is removed from the shown collection first, then its action is deleted from the
        /// outbox matching its concrete type by Guid.
        /// </summary>
        private void DeleteItem(OutboxItem item)
        {
            RemoveItem(item);
            RemoveEmptyGroups();

            switch (item)
            {
                case TaskOutboxItem _:
                    Outbox<Task>.Instance.DeleteAction(item.Guid);
                    break;
                case ChecklistOutboxItem _:
                    Outbox<ChecklistAction>.Instance.DeleteAction(item.Guid);
                    break;
                case ControlPlanRegistrationOutboxItem _:
                    Outbox<ControlPlanRegistrationAction>.Instance.DeleteAction(item.Guid);
                    break;
                case CaptureOutboxItem _:
                    Outbox<CaptureAction>.Instance.DeleteAction(item.Guid);
                    break;
                default:
                    throw new Exception(@"Unrecognized outbox type");
            }

            // The count changed, so NoData and the module tab badge are refreshed.
            UpdateStatus();
            ModulesTabbedPage.UpdateModuleTabBadge();
        }

        /// <summary>
        /// Ignores a null item. Task items get both Delete and Move to draft; every other kind gets
        /// only Delete.
        /// </summary>
        public async void PerformOutboxAction(OutboxItem item)
        {
            if (item == null) return;

            var deleteItem = new ActionSheetItem(L.T("Delete"), "Trash.png");
            var moveToDraft = new ActionSheetItem(L.T("Move to draft"), "Undo.png");

            var settings = new List<ActionSheetItem>();

            switch (item)
            {          
                case TaskOutboxItem _:
                    settings.Add(deleteItem);
                    settings.Add(moveToDraft);
                    break;
                default:
                    settings.Add(deleteItem);
                    break;
            }

            var action = await ActionSheet.Show(settings, item.Name);
            // Options are matched by reference against the two local ActionSheetItem instances, so
            // any other result, such as a dismissed sheet, does nothing.
            if (action == deleteItem)
            {         
                DeleteItem(item);
            }
            else if(action == moveToDraft)
            {
                MoveToDrafts(item);
            }
        }

        #endregion

        #region - Popups -

        /// <summary>
        /// Returns a generic Error title with no message when the action is gone or has no data.
        /// Otherwise the page is built only if the checklist template for the item's TypeID is
        /// available, and the check's error and message are passed through.
        /// </summary>
        private (Page,string,string) GetPage(ChecklistOutboxItem item)
        {
            var action = Outbox<ChecklistAction>.Instance.GetAction(item.Guid);
            var checklist = action?.Data;
            if (checklist != null)
            {
                var (_, isAvailable, error, message) = ChecklistUtilities.IsChecklistTemplateAvailable(item.TypeID);
                var page = isAvailable ? ChecklistUtilities.GetComposeChecklistPage(checklist, action.TypeID, null, false, action.PlannedID) : null;
                return (page, error, message);
            }
            return (null, L.T("Error"), null);
        }

        /// <summary>
        /// A missing action is reported as already sent; otherwise a compose page is opened on the
        /// action's task data together with the action itself.
        /// </summary>
        private (Page,string,string) GetPage(TaskOutboxItem item)
        {
            var action = Outbox<Task>.Instance.GetAction(item.Guid);
            if(action == null)
            {
                return (null, L.T("Error"), L.T("The task has been sent."));
            }
            return (new ComposeTaskPage(action.Data,null, false, action, false), null, null);
        }

        /// <summary>
        /// Removes the task from the view, then deletes it from the outbox and adds it back flagged
        /// as a draft. UpdateList filters drafts out, so it does not reappear here.
        /// </summary>
        private void MoveToDrafts(OutboxItem item)
        {
            RemoveItem(item);
            var action = Outbox<Task>.Instance.GetAction(item.Guid);
            if(action != null)
            {
                Outbox<Task>.Instance.DeleteAction(item.Guid);
                action.IsDraft = true;
                action.Data.SaveAsDraft = true;
                // Reset after changing the flags so the re-added action does not keep the earlier
                // non-draft state.
                action.ResetSerialized();
                Outbox<Task>.Instance.AddAction(action);
                // Restarts outbox processing once the draft version has been added back.
                Outbox<Task>.Instance.Fire(false);
            }
        }

        /// <summary>
        /// A missing action is reported as already sent; otherwise the edit permission check on the
        /// item's control plan item IDs decides whether a page is returned.
        /// </summary>
        private (Page,string,string) GetPage(ControlPlanRegistrationOutboxItem item)
        {
            var action = Outbox<ControlPlanRegistrationAction>.Instance.GetAction(item.Guid);
            if (action == null)
            {
                return (null, L.T("Error"), L.T("The registration has been sent."));
            }

            var payload = action.Data;

            var (canEditControlPlanRegistration, error, message) =
                ControlPlanUtilities.CanEditControlPlanRegistration(item.ControlPlanItemIDs);
            var page = canEditControlPlanRegistration ? new ComposeControlPlanRegistrationPage(payload, false,action.PlannedID) : null;
            return (page, error, message);
        }

        /// <summary>
        /// Unlike the other kinds, no null check or permission check is made, and empty strings are
        /// returned instead of null.
        /// </summary>
        private (Page,string,string) GetPage(CaptureOutboxItem item)
        {
            var action = Outbox<CaptureAction>.Instance.GetAction(item.Guid);
            return (new CaptureGalleryPage(action), "", "");
        }

        #endregion

        #region - Event handlers -

        /// <summary>
        /// Each handler ignores which action changed and rebuilds the full list.
        /// </summary>
        private void TaskOutbox_Changed(object sender, Task e)
        {
            UpdateList();
        }

        private void ChecklistOutbox_Changed(object sender, ChecklistAction e)
        {
            UpdateList();
        }

        private void ControlPlanRegistrationOutbox_Changed(object sender, ControlPlanRegistrationAction e)
        {
            UpdateList();
        }

        private void CaptureOutbox_Changed(object sender, CaptureAction e)
        {
            UpdateList();
        }

        #endregion

        #region - Static helpers -

        /// <summary>
        /// Fills the shared display fields for checklist, registration and capture items. Failed
        /// takes precedence over processing. For example, an action that has not failed, is
        /// processing and has an error message gets "Failed to send — Retrying...", the sending
        /// icon and IsBusy true. A pending action while offline keeps "Not sent" with the gray
        /// pending icon.
        /// </summary>
        public static void SetDetails<T>(OutboxItem item, string name, FieldSyncAction<T> action, bool isProcessing)
            where T : new()
        {
            var image = "RegistrationPending.png";
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
                image = "RegistrationPendingGray.png";

            var text = L.T("Not sent (singular)", "Not sent");
            var isBusy = false;

            var error = action.GetErrorMessage();

            if (action.Failed)
            {
                text = L.T("Failed to send");
                image = "RegistrationFailed.png";
            }
            else if (isProcessing)
            {
                if (string.IsNullOrEmpty(error))
                    text = L.T("Sending...");
                else
                    text = L.T("Failed to send") + @" — " + L.T("Retrying...");

                image = "RegistrationSending.png";
                isBusy = true;
            }

            item.Guid = action.ObjectGuid;
            item.Name = name;
            item.Status = text;
            item.Error = error;
            item.Image = image;
            item.IsBusy = isBusy;
            // Date holds text produced from the action's creation time, not a raw timestamp.
            item.Date = Common.Utilities.Utilities.FormatDateDifference(action.Created);
        }

        #endregion

        #region - Object types -

        /// <summary>
        /// Only Image and IsBusy raise PropertyChanged; the other properties are set once when the
        /// item is built, and later changes to them do not update bound views.
        /// </summary>
        public class OutboxItem : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public string Name { get; set; }
            public string Status { get; set; }
            public string Error { get; set; }
            public string Guid { get; set; }
            public string Date { get; set; }

            private string _Image;
            public string Image
            {
                get
                {
                    return _Image;
                }
                set
                {
                    _Image = value;
                    OnPropertyChanged(nameof(Image));
                }
            }

            private bool _IsBusy;
            public bool IsBusy
            {
                get
                {
                    return _IsBusy;
                }
                set
                {
                    _IsBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Repeats the SetDetails status rules inline and adds task naming. With
        /// IdentificationField "A12" and Title "Leak", the name is "A12 Leak", or "A12 Leak
        /// (draft)" for a draft.
        /// </summary>
        private class TaskOutboxItem : OutboxItem
        {
            public TaskOutboxItem(Task action)
            {
                var text = L.T("Not sent (singular)", "Not sent");
                var image = "RegistrationPending.png";
                if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
                    image = "RegistrationPendingGray.png";

                var name = action.Title;

                var isBusy = false;
                var error = action.GetErrorMessage();

                if (!string.IsNullOrEmpty(action.IdentificationField))
                {
                    name = action.IdentificationField + @" " + name;
                }

                if (action.Failed)
                {
                    text = L.T("Failed to send");
                    image = "RegistrationFailed.png";
                }
                else if (Outbox<Task>.Instance.IsProcessing(action.ObjectGuid))   
                {
                    if (string.IsNullOrEmpty(error))
                        text = L.T("Sending...");
                    else
                        text = L.T("Failed to send") + @" — " + L.T("Retrying...");

                    image = "RegistrationSending.png";
                    isBusy = true;
                }

                // An empty title replaces the whole name, prefix included, with "Untitled draft"
                // or "Untitled task".
                if (string.IsNullOrEmpty(action.Title))
                {
                    name = action.IsDraft ? L.T("Untitled draft") : L.T("Untitled task");
                }
                else if (action.IsDraft)
                {
                    name = name + " (" + L.T("draft") + ")";
                }

                Name = name;
                Status = text;
                Error = error;
                Guid = action.ObjectGuid;
                Image = image;
                IsBusy = isBusy;
                Date = Common.Utilities.Utilities.FormatDateDifference(action.Created);
            }
        }

        /// <summary>
        /// TypeID is kept so GetPage can check that the checklist template is available before
        /// opening it.
        /// </summary>
        public class ChecklistOutboxItem : OutboxItem
        {
            public int TypeID {  get; set; }

            public ChecklistOutboxItem(ChecklistAction action)
            {
                TypeID = action.TypeID;

                var template = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(action.TypeID);

                var name = L.T("New checklist");
                // When ObjectID is 0, the name comes from the template's prefix and name, falling
                // back to "New checklist" if no template exists for the type. Otherwise
                // IdentificationField is used as the name.
                if (action.ObjectID == 0)
                {
                    if (template != null)
                    {
                        name = template.Prefix + @" " + template.Name;
                    }
                }
                else
                {
                    name = action.IdentificationField;
                }

                var isProcessing = Outbox<ChecklistAction>.Instance.IsProcessing(action.ObjectGuid);

                SetDetails(this, name, action, isProcessing);
            }
        }

        /// <summary>
        /// ControlPlanItemIDs is taken from the action so GetPage can run the edit permission check
        /// without loading the action again.
        /// </summary>
        public class ControlPlanRegistrationOutboxItem : OutboxItem
        {
            public int ControlPlanID { get; set; }
            public List<int> ControlPlanItemIDs { get; set; }

            public ControlPlanRegistrationOutboxItem(ControlPlanRegistrationAction action)
            {
                ControlPlanID = action.ControlPlanID;
                ControlPlanItemIDs = action.GetItemsIDs();

                var name = action.Name;

                var isProcessing = Outbox<ControlPlanRegistrationAction>.Instance.IsProcessing(action.ObjectGuid);

                SetDetails(this, name, action, isProcessing);
            }
        }

        /// <summary>
        /// Named from the capture data's Name; the status fields come from SetDetails.
        /// </summary>
        public class CaptureOutboxItem : OutboxItem
        {
            public CaptureOutboxItem(CaptureAction action)
            {
                var name = action.Data.Name;
                var isProcessing = Outbox<CaptureAction>.Instance.IsProcessing(action.ObjectGuid);
                SetDetails(this, name, action, isProcessing);
            }
        }

        #endregion
    }
}
