/*
 * Loads or receives a checklist, lets the user edit its values, checks required fields, and queues
 * the result for sending. Both public constructors first load the template, then call a Setup
 * overload. Setup builds Checklist, moves attachment items into ChecklistPhotos, and sets
 * Location, control plan and hold-point state before Ready is raised. The UpdateItem overloads
 * change values, flag items as changed and write recovery data. Save runs ValidateForm and
 * IsFormCorrectlyFilled, merges the photos back into the items, replaces any pending outbox action
 * with a new ChecklistAction, and raises Saved. In hold-point checklists, CanEditHoldPoint limits
 * which items are editable and which count as required.
 */
using Common.Caching.Synchronization;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Controls.Form;
using Field.Models;
using Field.Service;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Common.ViewModels;
using Field.Views.Popups;
using Field.Utilities;
using System.Windows.Input;

namespace Field.ViewModels
{
    /// <summary>
    /// Most derived properties here read Template, Checklist or ControlPlan on every get and raise
    /// no notification of their own. UpdateHeaderTextInfo, UpdateStatusLabel, UpdateButtons and the
    /// Template setter push their changes to bindings.
    /// </summary>
    public class ComposeChecklistViewModel : ViewModelBase
    {
        #region Events

        /// <summary>
        /// Raised at the end of Save, after the outbox action is queued and recovery data is
        /// cleared. It is not raised when Template is null or validation fails.
        /// </summary>
        public event EventHandler Saved;
        /// <summary>
        /// In the checklist-ID path, raised only when both the checklist and its template were
        /// found. In the PostChecklist path, raised from the end of Setup.
        /// </summary>
        public event EventHandler Ready;

        #endregion Events

        #region Commands

        public ICommand SaveCommand { get; private set; }

        #endregion Commands

        #region Properties

        public PostChecklist Checklist { get; private set; }

        private APP_ChecklistTemplate _Template;

        /// <summary>
        /// The setter notifies ShowLocation, LocationRequired and PageStatusBarMessage because they
        /// derive from the template. IsHoldPointsChecklist and the other template-based properties
        /// are not notified here.
        /// </summary>
        public APP_ChecklistTemplate Template
        {
            get => _Template;
            private set
            {
                _Template = value;
                OnPropertyChanged(nameof(ShowLocation));
                OnPropertyChanged(nameof(LocationRequired));
                OnPropertyChanged(nameof(PageStatusBarMessage));
            }
        }

        /// <summary>
        /// Holds the attachment items that Setup splits off from the checklist items. AddPhotos
        /// merges them back into Checklist.Items before each send. It stays null until a Setup
        /// overload has run.
        /// </summary>
        public List<ChecklistPhoto> ChecklistPhotos { get; set; }

        /// <summary>
        /// A copy of the latest Location, refreshed by the Location setter.
        /// </summary>
        public BimSelection ScreenCaptureLocation = null;

        /// <summary>
        /// Set by the Location setter. Both Setup overloads reset it afterwards, so loading a
        /// stored location does not count as a change. Save uses it to decide IgnoreLocation, and
        /// ValidateForm uses it to decide whether to check the 3D image.
        /// </summary>
        public bool LocationChanged = false;

        /// <summary>
        /// Set by the Closed setter when the new value differs from Checklist.Closed at that
        /// moment. Cleared by QuickSave.
        /// </summary>
        private bool StatusChanged = false;

        public bool IsReady { get => SaveEnabled; }

        /// <summary>
        /// True while the outbox holds an action for this checklist's Guid. With a null Checklist,
        /// the null Guid is passed through to the lookup.
        /// </summary>
        public bool InOutbox { get => Outbox<ChecklistAction>.Instance.ContainsAction(Checklist?.Guid); }

        /// <summary>
        /// Recomputed by the template on every read. CanEditItem is passed in so that hold-point
        /// edit rights can affect what is returned.
        /// </summary>
        public List<ChecklistDisplayItem> VisibleBodyItems
        {
            get => Template.GetVisibleBodyItems(Checklist, CanEditItem);
        }

        /// <summary>
        /// Set by SetupHoldPoints. It is used by CanEditHoldPoint for new checklists, and its name
        /// goes into InfoText and the outbox detail.
        /// </summary>
        public APP_ChecklistHoldPoint CurrentHoldPoint;

        /// <summary>
        /// Chosen in SetupHoldPoints as Complete for the last role's hold point and Update
        /// otherwise. SaveChanges forces Update. Save copies it onto Checklist.
        /// </summary>
        public HoldPointActionEnum HoldPointAction;

        public string CurrentHoldPointReturnDescription;

        public string CurrentHoldPointReturnBy;

        public bool IsLocationReadOnly;

        public string PageStatusBarMessage => IsHoldPointsChecklist ? L.T("The checklist is completed.") : L.T("The checklist is completed. It has to be re-opened in order to save any changes.");

        /// <summary>
        /// A template that is null, or whose flags are false, gives false here.
        /// </summary>
        public bool LocationRequired => Template?.IsLocationRequired == true || Template?.IsLinked() == true;

        public Color StatusImageColor => !Closed ? FieldUtilities.StartedChecklistUIColor : FieldUtilities.CompletedChecklistUIColor;

        public string StatusLabel => !Closed ?
                                            L.T("Started (singular)", "Started")
                                            : L.T("Completed (singular)", "Completed");

        public string StatusLabelPrefix => L.T("Status") + ":  ";

        public bool ShowStatusLabel => !IsHoldPointsChecklist;

        /// <summary>
        /// Shown when the checklist belongs to a control plan item, or when it is an existing, open
        /// hold-point checklist.
        /// </summary>
        public bool ShowInfoText => (ControlPlanItem != null) || (IsHoldPointsChecklist && (!IsNew && !Closed));

        public string InfoTextPrefix => (IsHoldPointsChecklist ? L.T("Current hold point") : ControlPlan.TypeToString()) + ": ";

        public string InfoText => IsHoldPointsChecklist ? CurrentHoldPoint?.Name : ControlPlan?.Name;

        public ImageSource InfoIcon => IsHoldPointsChecklist ? "ArrowRightSmall.png" : CalbedexUtil.OnPlatform("InfoSmallSelected.png", "InfoSmall.png");

        /// <summary>
        /// The UpdateItem overloads check this after each edit, so any pending change (not only the
        /// edited item) triggers a recovery save.
        /// </summary>
        public bool IsChanged => LocationChanged || StatusChanged || Checklist?.Items?.Any(item => item.IsChanged) == true;

        public APP_ControlPlanItem ControlPlanItem { get; private set; }

        public APP_ControlPlan ControlPlan { get; private set; }

        public bool IsTestPlan { get => ControlPlan?.PlanType == ControlPlanTypeEnum.TestPlan; }

        public bool IsHoldPointsChecklist { get => Template?.IsHoldPointsChecklist == true; }

        public bool ShowLocation => Template?.IsLocationActive == true;

        /// <summary>
        /// Reset by each Setup. Save reports the whole seconds elapsed since then to analytics.
        /// </summary>
        private DateTime composeStarted = System.DateTime.Now;

        /// <summary>
        /// Offered only for a new, unplanned checklist that is not already waiting in the outbox
        /// and has a template.
        /// </summary>
        public bool ShowToolbarTitleButton => IsNew && !InOutbox && !IsPlanned && Template != null;

        public bool Closed
        {
            get => Checklist?.Closed == true;
            // The setter dereferences Checklist, so it needs a loaded checklist. Reopening (false)
            // also hides the completed-status bar, so a later ValidateForm no longer asks to
            // reopen.
            set
            {
                StatusChanged = (value != Checklist.Closed);
                Checklist.Closed = value;
                OnPropertyChanged(nameof(Closed));
                if (!value && ShowStatusBar)
                {
                    ShowStatusBar = false;
                }

                UpdateStatusLabel();
            }
        }

        private bool _ShowStatusBar;
        public bool ShowStatusBar
        {
            get => _ShowStatusBar;
            set
            {
                _ShowStatusBar = value;
                OnPropertyChanged(nameof(ShowStatusBar));
            }
        }

        private string _TypeName;
        public string TypeName
        {
            get => _TypeName;
            set
            {
                _TypeName = value;
                OnPropertyChanged(nameof(TypeName));
            }
        }

        private bool _IsNew;
        public bool IsNew
        {
            get => _IsNew;
            set
            {
                _IsNew = value;
                OnPropertyChanged(nameof(IsNew));
            }
        }

        private FormattedString _LocationTextFormatted;
        public FormattedString LocationTextFormatted
        {
            get => _LocationTextFormatted;
            set
            {
                _LocationTextFormatted = value;
                OnPropertyChanged(nameof(LocationTextFormatted));
            }
        }

        private string _HoldPointsWorkPackageName;
        public string HoldPointsWorkPackageName
        {
            get => _HoldPointsWorkPackageName;
            set
            {
                _HoldPointsWorkPackageName = value;
                OnPropertyChanged(nameof(HoldPointsWorkPackageName));
            }
        }

        private BimSelection _Location;
        public BimSelection Location
        {
            get => _Location;
            // Dereferences the new value, so it must not be null. The formatted text uses "\n" as
            // its separator and falls back to an empty FormattedString. The assignment always
            // marks LocationChanged; Setup clears it again after the initial load.
            set
            {
                _Location = value;
                Checklist.Location = Location.ToPostLocation();
                LocationTextFormatted = Location.ToLocationTextFormatted("\n") ?? new FormattedString();
                LocationChanged = true;
                ScreenCaptureLocation = Location?.Clone();
            }
        }

        private APP_ChecklistHoldPointRole _CurrentHoldPointRole;
        public APP_ChecklistHoldPointRole CurrentHoldPointRole
        {
            get => _CurrentHoldPointRole;
            // Keeps Checklist.HoldPointCurrentRoleID and HoldPointsWorkPackageName in step with
            // the role. A null role clears both, and Checklist must already exist.
            set
            {
                _CurrentHoldPointRole = value;
                Checklist.HoldPointCurrentRoleID = value?.RoleID;
                HoldPointsWorkPackageName = value?.WorkPackageName;
            }
        }

        public string IdentificationField { get; private set; }

        public int? PlannedID { get; set; }

        public bool IsPlanned => PlannedID != null;

        /// <summary>
        /// IsReady and DownloadEnabled mirror this value. UpdateButtons notifies bindings when
        /// Checklist, Template or IsBusy may have changed.
        /// </summary>
        public bool SaveEnabled => Checklist != null && !IsBusy && Template != null;

        public bool DownloadEnabled => SaveEnabled;

        public List<ViewChecklistTask> Tasks { get; set; } = new List<ViewChecklistTask>();

        /// <summary>
        /// Filled by Setup(ViewChecklist) with the loaded value items that carry a dynamic instance
        /// ID.
        /// </summary>
        public List<ViewChecklistItem> ExistingDynamicInstances { get; set; } = new List<ViewChecklistItem>();

        #endregion

        /// <summary>
        /// Unique IDs of the items that were flagged as changed when a PostChecklist was handed in.
        /// Setup clears those flags if the checklist is already in the outbox, and AddToOutbox sets
        /// them again so the resend still carries them.
        /// </summary>
        private List<string> ChangedItemUniqueIDs = new List<string>();

        /// <summary>
        /// Setup shared by both public constructors: the refresh button is shown and SaveCommand
        /// runs Save.
        /// </summary>
        private ComposeChecklistViewModel() : base()
        {
            this.ShowRefreshButton = true;
            SaveCommand = new ClickCommand(Save);
        }

        /// <summary>
        /// Opens an existing checklist by ID. ChecklistUtilities.DeleteIfOutdated runs first,
        /// before the first load. Refresh reloads with getFromCache false, so it skips the cached
        /// copy.
        /// </summary>
        public ComposeChecklistViewModel(int checklistID, string title = null, bool getFromCache = true) : this()
        {
            this.IsNew = false;
            RefreshCommand = new ClickCommand(() => Update(checklistID, false));
            ChecklistUtilities.DeleteIfOutdated(checklistID);
            PageTitle = title;
            Update(checklistID, getFromCache);
        }

        /// <summary>
        /// An ID of 0 marks a new checklist. Refresh repeats the same load with the original
        /// checklist object, typeID and selection.
        /// </summary>
        public ComposeChecklistViewModel(PostChecklist checklist, int? typeID, int? plannedID = null, BimSelection selection = null) : this()
        {
            this.IsNew = checklist.ID == 0;
            this.PlannedID = plannedID;

            RefreshCommand = new ClickCommand(() => Update(checklist, typeID, selection));

            Update(checklist, typeID, selection);
        }

        /// <summary>
        /// Only Date, DateTime and Weather values are handled here. Any other type leaves the item
        /// unflagged. The item's update method reports whether the stored value actually differed.
        /// </summary>
        public void UpdateItem(PostChecklistItem item, TemplateValueTypeEnum type, System.DateTime? value, bool doRecoverySave = true)
        {
            var changed = false;
            switch (type)
            {
                case TemplateValueTypeEnum.Date:
                    changed = item.UpdateDateValue(value);
                    break;

                case TemplateValueTypeEnum.DateTime:
                case TemplateValueTypeEnum.Weather:
                    changed = item.UpdateDateTimeValue(value);
                    break;
            }

            if (changed)
            {
                item.IsChanged = true;
            }

            if (doRecoverySave && this.IsChanged)
            {
                this.SaveRecoveryData();
            }
        }

        /// <summary>
        /// The item's counter update reports whether the value differed. Only then is the item
        /// flagged.
        /// </summary>
        public void UpdateItem(PostChecklistItem item, RedGreenCounterValue value, bool doRecoverySave = true)
        {
            var changed = item.UpdateCounterValue(value);
            if (changed)
            {
                item.IsChanged = true;
            }

            if (doRecoverySave && this.IsChanged)
            {
                this.SaveRecoveryData();
            }
        }

        /// <summary>
        /// Null and empty strings are treated as the same value. For example, old "" and new null
        /// compare as null == null, so nothing is flagged. An empty input is stored as null, and
        /// the value is written even when it is unchanged.
        /// </summary>
        public void UpdateItem(PostChecklistItem item, string value, bool doRecoverySave = true)
        {
            string oldValue = item.Value;
            if (string.IsNullOrEmpty(oldValue))
            {
                oldValue = null;
            }

            if (string.IsNullOrEmpty(value))
            {
                value = null;
            }

            var changed = !string.Equals(oldValue, value);
            if (changed)
            {
                item.IsChanged = true;
            }

            item.Value = value;

            if (doRecoverySave && this.IsChanged)
            {
                this.SaveRecoveryData();
            }
        }

        /// <summary>
        /// The item's list update reports whether the selection differed. The recovery save follows
        /// the checklist-wide IsChanged.
        /// </summary>
        public void UpdateItem(PostChecklistItem item, List<string> values, bool doRecoverySave = true)
        {
            var changed = item.UpdateListSelectionValues(values);
            if (changed)
            {
                item.IsChanged = true;
            }

            if (doRecoverySave && this.IsChanged)
            {
                this.SaveRecoveryData();
            }
        }

        /// <summary>
        /// Acts as a toggle. With current ["A"], picking "A" gives valueChanged false and clears
        /// the selection; picking "B" stores ["B"]. A blank or whitespace value always clears it.
        /// </summary>
        public void UpdateSingleSelectionListValue(PostChecklistItem item, string value)
        {
            var valueChanged = item.ListSelectionValues?.FirstOrDefault() != value;
            var newValue = (!string.IsNullOrWhiteSpace(value) && valueChanged) ? (new List<string> { value }) : null;
            this.UpdateItem(item, newValue, true);
        }

        /// <summary>
        /// Copies the signature bytes, extension, Guid and edited image path onto the item. It
        /// always flags the item and writes recovery data, with no comparison to the old value.
        /// </summary>
        public void UpdateSignature(PostChecklistItem item, string name, PhotoFile photoFile)
        {
            item.Data = photoFile.FileBytes;
            item.Comment = name;
            item.Filetype = photoFile.FileExtension;
            item.Guid = photoFile.Guid;
            item.Value = photoFile.EditedImagePath;
            item.IsChanged = true;

            this.SaveRecoveryData();
        }

        /// <summary>
        /// Holds a lock on the Checklist object while the template item resolves its value item,
        /// passing the current edit right for that item.
        /// </summary>
        public PostChecklistItem GetValueItem(APP_ChecklistTemplateItem templateItem, string dynamicInstanceID = null)
        {
            lock (Checklist)
            {
                return templateItem.GetValueItem(Checklist, CanEditItem(templateItem), dynamicInstanceID);
            }
        }

        /// <summary>
        /// Returns a copy of the current location, so the caller can change it without touching
        /// this view model. When no location is set and location editing is allowed, it starts from
        /// the project's settings instead.
        /// </summary>
        public BimSelection GetSelectLocation()
        {
            var result = Location?.Clone();
            if ((result == null) && !this.IsLocationReadOnly)
            {
                result = BimSelection.From(ProjectCache.Instance.Settings);
            }

            return result;
        }

        /// <summary>
        /// Returns the value of the first element property whose key equals the item's
        /// BimPropertyName. A missing location, missing property list or no matching key gives
        /// null.
        /// </summary>
        public static string GetBIMPropertyValue(BimSelection location, APP_ChecklistTemplateItem templateItem)
        {
            if (location == null)
            {
                return null;
            }

            if (location.ElementProperties == null)
            {
                return null;
            }

            var keyValue = location.ElementProperties.FirstOrDefault(p => p.Key == templateItem.BimPropertyName);

            return keyValue?.Value;
        }

        /// <summary>
        /// For hold-point checklists this sets the action to Update. ValidateForm then accepts the
        /// save without the completed-checklist prompt or the required-field check.
        /// </summary>
        public void SaveChanges()
        {
            if (this.IsHoldPointsChecklist)
            {
                this.HoldPointAction = HoldPointActionEnum.Update;
            }

            Save();
        }

        /// <summary>
        /// The method is async void, so callers cannot await it and any exception is not returned
        /// to them. Photos are merged into the items before the outbox action is built, so the
        /// queued checklist includes them.
        /// </summary>
        public async void Save()
        {
            Analytics.TrackEvent("Registration", "Send", "Checklist", Convert.ToInt32((DateTime.Now - composeStarted).TotalSeconds));
            if (Template == null || (!await this.ValidateForm()))
            {
                return;
            }

            this.AddPhotos();

            Checklist.TemplateID = Template.ID;
            // Only an existing checklist whose location was left untouched is sent with
            // IgnoreLocation. New checklists always send their location.
            Checklist.IgnoreLocation = !LocationChanged && !IsNew;
            Checklist.HoldPointAction = this.HoldPointAction;

            // Update cache
            this.AddToOutbox();

            // Once the action is queued, the locally cached copy of an existing checklist is
            // removed.
            if (Checklist.ID > 0)
            {
                ProjectCache.Instance.GetChecklistCache().Delete(Checklist.ID);
            }

            // The plan type is passed only when the control plan can create registrations,
            // otherwise null.
            var registrationPlanType = this.ControlPlan?.CanCreateRegistrations == true ? (ControlPlanTypeEnum?)ControlPlan.PlanType : null;
            ProjectCache.Instance.Settings.UpdateChecklistRegistrationSettings(Template.TypeID, registrationPlanType);

            ChecklistDataRecovery.Clear();
            Saved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Queues the checklist without validation, analytics or raising Saved, and needs a loaded
        /// Template. Afterwards it resets all change tracking and IsNew, so IsChanged reads false
        /// and a later Save treats the checklist as existing.
        /// </summary>
        public void QuickSave()
        {
            AddPhotos();

            Checklist.TemplateID = Template.ID;
            Checklist.IgnoreLocation = false;

            AddToOutbox();

            LocationChanged = false;
            Checklist.Location = Checklist.Location;

            this.IsNew = false;
            this.StatusChanged = false;
            foreach (var item in this.Checklist.Items)
            {
                item.IsChanged = false;
            }
        }

        /// <summary>
        /// Items whose Guid matches a photo's document Guid are removed before fresh items from
        /// each photo are appended. This keeps repeated saves from adding the same photo twice.
        /// </summary>
        private void AddPhotos()
        {
            var photoChecklistItems = ChecklistPhotos.Select(x => x.ToPost());
            var removeGuids = ChecklistPhotos.Select(x => x.DocumentFile.Guid);
            Checklist.Items.RemoveAll(x => removeGuids.Contains(x.Guid));
            Checklist.Items.AddRange(photoChecklistItems);
        }

        /// <summary>
        /// Flags again the items remembered in ChangedItemUniqueIDs before the checklist is packed
        /// into the action. The identification falls back to the template prefix.
        /// </summary>
        private void AddToOutbox()
        {
            foreach (var uniqueID in ChangedItemUniqueIDs)
            {
                var item = Checklist.Items.FirstOrDefault(vi => vi.GetChecklistItemUniqueID() == uniqueID);
                if (item != null)
                {
                    item.IsChanged = true;
                }
            }

            var action = new ChecklistAction(
                Checklist,
                Template.TypeID,
                PlannedID,
                ProjectCache.Instance.ProjectID,
                isHoldPointsChecklist: IsHoldPointsChecklist)
            {
                Detail = Checklist.GetChecklistDetail(Template.TypeID, CurrentHoldPoint?.Name, HoldPointsWorkPackageName),
                IdentificationField = IdentificationField ?? Template.Prefix
            };

            // Deleting any action with the same object Guid first keeps at most one pending action
            // per checklist. Fire then starts the outbox processing.
            Outbox<ChecklistAction>.Instance.DeleteAction(action.ObjectGuid);
            Outbox<ChecklistAction>.Instance.AddAction(action);
            Outbox<ChecklistAction>.Instance.Fire();
        }

        private void UpdateButtons()
        {
            OnPropertyChanged(nameof(SaveEnabled));
            OnPropertyChanged(nameof(DownloadEnabled));
        }

        /// <summary>
        /// The no-data state stays on until the template has loaded. If no template is available,
        /// the view keeps showing the no-data state with a "Template is not available" title.
        /// </summary>
        private async void Update(PostChecklist checklist, int? typeID, BimSelection selection)
        {
            NoData = true;
            UpdateNoData();

            Template = await LoadTemplateAsync(typeID, checklist.TemplateID);
            if (Template == null)
            {
                var errorTitle = L.T("Template is not available");
                NoData = true;
                UpdateNoData(false, false, errorTitle);
            }
            else
            {
                Setup(checklist, selection);

                NoData = false;
                UpdateNoData(false, false);
            }
        }

        /// <summary>
        /// When allowed, tries the cache first and loads asynchronously only on a miss. A load
        /// exception sets fail and keeps its message for the no-data view. The buttons are
        /// refreshed before and after, because SaveEnabled depends on Checklist and Template.
        /// </summary>
        private async void Update(int checklistID, bool getFromCache)
        {
            var cache = ProjectCache.Instance.GetChecklistCache();
            ViewChecklist checklist = null;
            var fail = false;
            var errorTitle = L.T("No data");
            string errorMessage = null;

            NoData = true;
            UpdateNoData();

            UpdateButtons();

            if (getFromCache)
            {
                checklist = cache.GetChecklist(checklistID);
            }

            if (checklist == null)
            {
                try
                {
                    checklist = await cache.LoadChecklistAsync(checklistID);
                }
                catch (Exception e)
                {
                    fail = true;
                    errorMessage = e.Message;
                }
            }

            if (checklist != null)
            {
                Template = await LoadTemplateAsync(checklist.TypeID, checklist.TemplateID);
                if (Template == null)
                {
                    errorTitle = L.T("Template is not available");
                    // "Please try again." is shown only while the checklist configuration reports
                    // that it is updating.
                    errorMessage = ProjectCache.Instance.ChecklistConfiguration.Updating ? L.T("Please try again.") : null;
                }
            }

            var success = (checklist != null) && (Template != null);
            NoData = !success;

            UpdateNoData(fail, false, errorTitle, "", true, errorMessage);

            if (success)
            {
                Setup(checklist);
                Ready?.Invoke(this, EventArgs.Empty);
            }

            UpdateButtons();
        }

        /// <summary>
        /// With a typeID, the template is looked up by type and templateID is not used. Without
        /// one, it is looked up by template ID.
        /// </summary>
        private static async Task<APP_ChecklistTemplate> LoadTemplateAsync(int? typeID, int templateID)
        {
            APP_ChecklistTemplate template = typeID == null
                ? await ProjectCache.Instance.ChecklistConfiguration.GetTemplateByTemplateIDAsync(templateID)
                : await ProjectCache.Instance.ChecklistConfiguration.GetTemplateAsync(typeID.Value);

            // A hold-point template gives null when the configuration holds no hold-point role for
            // its type, so callers treat it as unavailable.
            if ((template?.IsHoldPointsChecklist == true) &&
                (ProjectCache.Instance.ChecklistConfiguration.HoldPointRoles?.Any(x => x.ChecklistTypeID == template.TypeID) != true))
            {
                // Do not create a checklist if the given user has not been assigned any roles
                return null;
            }

            return template;
        }

        /// <summary>
        /// The checks run in this order. First, a new or relocated checklist must still have its 3D
        /// image. Second, a linked template needs a real location (None or Brand is rejected).
        /// Third, a checklist that is neither closed nor hold-point passes without the
        /// required-field check. So only closing a checklist, or completing a hold point, reaches
        /// IsFormCorrectlyFilled.
        /// </summary>
        private async Task<bool> ValidateForm()
        {
            if ((LocationChanged || this.IsNew) && LocationUtilities.IsMissing3DLocationImage(Checklist?.Location))
            {
                await Navigation.DisplayAlert(L.T("Error in selected 3D location"), L.T("Please choose the 3D location again."), L.T("OK"));
                CalbedexUtil.ReportError("Missing 3D image in ComposeChecklistViewModel");
                return false;
            }

            if (Template.IsLinked() && (Location == null || Location.LocationType == LocationType.None || Location.LocationType == LocationType.Brand))
            {
                await Navigation.DisplayAlert(L.T("Location is required"), L.T("Please select a location on a drawing or in 3D."), L.T("OK"));
                return false;
            }

            if (Closed || IsHoldPointsChecklist)
            {
                // Returning or updating a hold point skips the required-field check.
                if (IsHoldPointsChecklist && (HoldPointAction == HoldPointActionEnum.Return || HoldPointAction == HoldPointActionEnum.Update))
                {
                    return true;
                }

                // The status bar is shown only for a checklist that was loaded as completed. If
                // the user accepts, Closed = false hides the bar and a fresh Save runs. This call
                // then returns false so the first save stops.
                if (ShowStatusBar)
                {
                    // Ask the field worker if he wants to reopen and then save.
                    bool result = await Navigation.DisplayAlert(null, L.T("It is not allowed to save changes to a completed checklist. In order to save the changes, reopen and then save."), L.T("Reopen and save"), L.T("Cancel"));
                    if (result)
                    {
                        Closed = false;
                        Save();
                    }

                    return false;
                }
            }
            else
            {
                return true;
            }

            string missingFieldsMessage;
            var valid = this.IsFormCorrectlyFilled(out missingFieldsMessage);
            if (!valid)
            {
                await Navigation.DisplayAlert(L.T("Missing fields"), missingFieldsMessage, L.T("OK"));
            }

            return valid;
        }

        /// <summary>
        /// Builds one message listing every missing value, missing image, work package and
        /// location. An empty message means the form is complete. An item counts as empty only when
        /// it has no text, no selections, no date, no date-time and no data.
        /// </summary>
        private bool IsFormCorrectlyFilled(out string missingFieldsMessage)
        {
            missingFieldsMessage = "";

            // 1. Evaluate all items with empty values
            var missingKeys = new List<string>();
            var notFilledItems = Checklist.Items
                                          .Where(x =>
                                          {
                                              return string.IsNullOrWhiteSpace(x.Value) &&
                                                     x.ListSelectionValues?.Any() != true &&
                                                     x.DateValue == null &&
                                                     x.DateTimeValue == null &&
                                                     x.Data == null;
                                          }).Select(x => x.GetChecklistItemUniqueID()).ToList();

            // Each tuple holds the unique ID, key, dynamic instance ID, template item and dynamic
            // instance name. Header items have no instance, so their ID and name are null.
            var allItems = this.Template.GetHeaderItems()
                                        .Select(h => (h.GetChecklistItemUniqueID(null), h.Key, null as string, h, null as string))
                                        .Concat(this.VisibleBodyItems
                                                    .Select(b => (b.ChecklistItem.GetChecklistItemUniqueID(), b.TemplateItem.Key, b.ChecklistItem.DynamicInstanceID, b.TemplateItem, b.DynamicInstanceName)))
                                        .ToList();

            // Only items the user may edit can be required. The check uses CanEditItem through
            // GetIsRequired.
            missingKeys.AddRange(allItems.Where(i => this.GetIsRequired(i.Item4) && notFilledItems.Contains(i.Item1)).Select(i => i.Item1));

            // 2. Evaluate per-item if an image is missing
            var missingImages = allItems.Where(i => this.GetIsImageRequired(i.Item4) &&
                                                    !this.ChecklistPhotos.HasAnyChecklistPhotos(i.Item4.Key, i.Item3) &&
                                                    (string.IsNullOrEmpty(i.Item3) || ChecklistUtilities.AllowDynamicItemAttachments))
                                        .Select(i => i.Item1)
                                        .ToList();

            // 3. Evaluate combined missing insert fields with missing images
            var missingInsertFieldAndImages = missingKeys.Intersect(missingImages);
            // All flagged IDs in one set, so each item is looked up once when the message is
            // written.
            var allMissingEntriesAndImagesAndEntryWithImage = new HashSet<string>(missingKeys.Union(missingImages).Union(missingInsertFieldAndImages));
            var stringBuilder = new StringBuilder();
            var bullet = CalbedexUtil.OnPlatform("• ", "\t\t• ");
            // A new hold-point checklist must have a role chosen. Otherwise "Work package" is
            // listed.
            if (this.IsHoldPointsChecklist)
            {
                if (this.IsNew)
                {
                    // Specify Role if it has not been set.
                    if (!this.Checklist.HoldPointCurrentRoleID.HasValue)
                    {
                        stringBuilder.Append(bullet + L.T("Work package"));
                    }
                }
            }

            if (Template.IsLocationRequired && Template.IsLocationActive)
            {
                if (Location == null || Location.LocationType == LocationType.None)
                {
                    stringBuilder.Append(bullet + L.T("Location"));
                }
            }

            // Items are grouped under their dynamic instance name, which is written when it
            // differs from the last one printed. A named group after earlier text gets a blank
            // line before it. Each flagged item then gets a bullet and a suffix: "(field and
            // image)" when both are missing, "(image)" when only the image is.
            if (allMissingEntriesAndImagesAndEntryWithImage.Any())
            {
                string lastHeader = null;
                foreach (var item in allItems)
                {
                    if (allMissingEntriesAndImagesAndEntryWithImage.Contains(item.Item1) && !string.Equals(item.Item5, lastHeader))
                    {
                        lastHeader = item.Item5;

                        if ((stringBuilder.Length > 0) && !string.IsNullOrWhiteSpace(item.Item5))
                        {
                            stringBuilder.Append("\n\n");
                        }
                        else
                        {
                            stringBuilder.Append("\n");
                        }

                        stringBuilder.Append(item.Item5);
                    }

                    if (allMissingEntriesAndImagesAndEntryWithImage.Contains(item.Item1))
                    {
                        stringBuilder.Append("\n" + bullet);
                    }

                    if (missingInsertFieldAndImages.Contains(item.Item1))
                    {
                        stringBuilder.Append(item.Item4.Name + " " + L.T("(field and image)"));
                    }
                    else if (missingImages.Contains(item.Item1))
                    {
                        stringBuilder.Append(item.Item4.Name + " " + L.T("(image)"));
                    }
                    else if (missingKeys.Contains(item.Item1))
                    {
                        stringBuilder.Append(item.Item4.Name);
                    }
                }
            }

            var message = stringBuilder.ToString();
            if (!string.IsNullOrWhiteSpace(message))
            {
                missingFieldsMessage = L.T("The following items are required in order to complete the checklist:") + "\n" + message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a fresh PostChecklist from the loaded view data. Attachments go to
        /// ChecklistPhotos and the other value items become post items. Each load gets a new
        /// HoldPointRevisionGuid.
        /// </summary>
        private void Setup(ViewChecklist checklist)
        {
            composeStarted = System.DateTime.Now;

            Tasks = checklist.Tasks;
            ExistingDynamicInstances = checklist.ValueItems.Where(vi => !string.IsNullOrEmpty(vi.DynamicInstanceID)).ToList();

            ChecklistPhotos = checklist
               .ValueItems
               .Where(x => x.DataTypeEnum == ChecklistItemDataTypeEnum.Attachment)
               .Select(x => new ChecklistPhoto(x))
               .ToList();

            var checklistItems = checklist
                .ValueItems
                .Where(x => x.DataTypeEnum != ChecklistItemDataTypeEnum.Attachment)
                .Select(x => x.ToPost()).ToList();

            this.Checklist = new PostChecklist()
            {
                ID = checklist.ID,
                Closed = checklist.Closed,
                Guid = checklist.Guid,
                HoldPointRevisionGuid = System.Guid.NewGuid().ToString(),
                TemplateID = this.Template.ID,
                CommitLogID = checklist.CommitLogID,
                Items = checklistItems,
                Location = checklist.Location.ToPostLocation(),
                HoldPointCurrentRoleID = checklist.ViewHoldPointData?.HoldPointCurrentRoleID,
                ManagedByCommentID = checklist.ManagedByCommentID
            };

            // The completed-status bar appears only for an existing checklist that is closed.
            ShowStatusBar = Checklist.Closed && !IsNew;

            if (checklist.Location != null)
            {
                // Assigning through the Location setter also fills the formatted text and the
                // screen-capture copy. LocationChanged is reset right after.
                Location = BimSelection.From(checklist.Location);
            }

            LocationChanged = false;
            TypeName = Template?.Name;
            IdentificationField = checklist.IdentificationField;
            CurrentHoldPointReturnDescription = checklist.ViewHoldPointData?.HoldPointReturnDescription;
            CurrentHoldPointReturnBy = checklist.ViewHoldPointData?.HoldPointReturnBy;

            // Control plan and hold points are set up after Checklist exists, because
            // SetupHoldPoints reads the checklist's role ID.
            this.SetupControlPlan(checklist.TypeID);
            this.SetupHoldPoints();
            this.UpdateTitle();
        }

        /// <summary>
        /// Uses the passed checklist object itself and replaces its Items list with one that has no
        /// attachments. A given selection takes priority over the checklist's stored location.
        /// </summary>
        private void Setup(PostChecklist checklist, BimSelection selection)
        {
            composeStarted = System.DateTime.Now;
            ChecklistPhotos = checklist
                .Items
                .Where(x => x.DataTypeEnum == ChecklistItemDataTypeEnum.Attachment)
                .Select(x => new ChecklistPhoto(x))
                .ToList();

            this.Checklist = checklist;
            this.Checklist.Items = checklist.Items.Where(x => x.DataTypeEnum != ChecklistItemDataTypeEnum.Attachment).ToList();
            this.Checklist.TemplateID = this.Template.ID;
            ShowStatusBar = Checklist.Closed && !IsNew;

            if (selection != null)
            {
                Location = selection;
            }
            else if (Checklist.Location != null)
            {
                Location = BimSelection.From(Checklist.Location);
            }

            LocationChanged = false;

            TypeName = Template?.Name;
            // The changed IDs are captured before the flags are cleared for an outbox checklist,
            // so AddToOutbox can restore them on the next send.
            ChangedItemUniqueIDs = checklist.Items?.Where(item => item.IsChanged).Select(ChecklistUtilities.GetChecklistItemUniqueID).ToList();
            if (InOutbox)
            {
                foreach (var item in checklist.Items)
                {
                    item.IsChanged = false;
                }
            }

            this.UpdateTitle();
            this.SetupSignatures();
            SetupControlPlan(Template.TypeID);
            SetupHoldPoints();

            Ready?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateTitle()
        {
            PageTitle = IdentificationField ?? TypeName;
        }

        /// <summary>
        /// For each signature that has bytes, a signature photo file is created and the item's
        /// Value is pointed at its temporary edited path.
        /// </summary>
        private void SetupSignatures()
        {
            var signatures = Checklist.GetSignatures();

            foreach (var entry in signatures)
            {
                if (entry.Data != null)
                {
                    var photoFile = DependencyService.Get<IPhotoUtil>().CreatePhotoFile(entry.Data, FileType.Signature);
                    entry.Value = photoFile.EditedImagePathTemp;
                }
            }
        }

        private void SetupControlPlan(int checklistTypeID)
        {
            // Only the plan and the plan item are kept from the returned tuple.
            var (plan, _, _, item) = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromChecklist(checklistTypeID);
            this.ControlPlan = plan;
            this.ControlPlanItem = item;
            this.UpdateHeaderTextInfo();
        }

        /// <summary>
        /// A hold-point template must have a default hold point, because First throws otherwise.
        /// The current hold point is the one of the assigned role, or the default hold point when
        /// no role is assigned.
        /// </summary>
        private void SetupHoldPoints()
        {
            if (!this.IsHoldPointsChecklist)
            {
                return;
            }

            var holdPointRoles = ProjectCache.Instance.ChecklistConfiguration.HoldPointRoles ?? new List<APP_ChecklistHoldPointRole>();
            var holdPoint = Template.HoldPoints.First(x => x.IsDefault);
            var holdPointAssignedRoleID = this.Checklist.HoldPointCurrentRoleID;
            this.CurrentHoldPointRole = holdPointRoles.FirstOrDefault(x => x.RoleID == holdPointAssignedRoleID);
            this.CurrentHoldPoint = holdPointAssignedRoleID != null ?
                Template.HoldPoints.FirstOrDefault(x => x.ID == this.CurrentHoldPointRole?.HoldPointID)
                : holdPoint;

            this.HoldPointAction = (this.CurrentHoldPointRole?.IsLastHoldPointRole == true) ? HoldPointActionEnum.Complete : HoldPointActionEnum.Update;
            // Location editing follows the edit right on the default hold point. It is evaluated
            // before a new checklist's role is preselected below.
            this.IsLocationReadOnly = !this.CanEditHoldPoint(holdPoint.ID);

            if (this.IsNew)
            {
                // A supervisor role is preselected only when exactly one role of this type has the
                // user on it. With zero or several matches, no role is chosen.
                var defaultHoldPointRole = holdPointRoles
                                                .Where(x => x.ChecklistTypeID == Template.TypeID &&
                                                            x.IsSuperVisorRole &&
                                                            x.IsUserOnRole)
                                                .ToList();
                APP_ChecklistHoldPointRole role = defaultHoldPointRole.Count == 1 ? defaultHoldPointRole.First() : null;
                this.CurrentHoldPointRole = role;
            }

            this.UpdateHeaderTextInfo();
            this.UpdateStatusLabel();
        }

        public bool CanEditItem(APP_ChecklistTemplateItem templateItem)
        {
            return this.CanEditHoldPoint(templateItem.HoldPointID);
        }

        /// <summary>
        /// A non-hold-point checklist is always editable and a closed one never is. A new checklist
        /// allows its current hold point. An existing one allows the current role's hold point, and
        /// only when the user is on that role.
        /// </summary>
        public bool CanEditHoldPoint(int? holdPointID)
        {
            if (!this.IsHoldPointsChecklist)
            {
                return true;
            }

            if (this.Closed)
            {
                return false;
            }

            return this.IsNew ? this.CurrentHoldPoint.ID == holdPointID
                              : holdPointID == this.CurrentHoldPointRole.HoldPointID &&
                                this.CurrentHoldPointRole.IsUserOnRole;
        }

        /// <summary>
        /// A return message is shown only on a hold point the user may edit, and only when a return
        /// description exists.
        /// </summary>
        public bool HasHoldPointReturnMessage(int holdPointID)
        {
            return this.CanEditHoldPoint(holdPointID) && !string.IsNullOrWhiteSpace(this.CurrentHoldPointReturnDescription);
        }

        /// <summary>
        /// For example, "[a]+[b]" with a = 2 and b = 3 becomes "2+3", which evaluates to "5". If
        /// any referenced integer or float input is empty, the result is null.
        /// </summary>
        public string GetCalculationValue(CalculationEntry entry)
        {
            if (string.IsNullOrEmpty(entry.CalculationExpression))
            {
                return null;
            }

            // An item is picked when its bracketed form "[key]" appears in the expression text,
            // the same form the replacement below looks for.
            var numberInputs = Template.Items
                                       .Where(item => item.ValueType == TemplateValueTypeEnum.Integer || item.ValueType == TemplateValueTypeEnum.Float)
                                       .Where(item => entry.CalculationExpression.Contains($"[{item.Key}]"))
                                       .Select(templateItem => GetValueItem(templateItem, null))
                                       .Select(valueItem => new KeyValue() { Key = valueItem.Key, Value = valueItem.Value });

            var expression = entry.CalculationExpression;
            foreach (var valueItem in numberInputs)
            {
                if (string.IsNullOrEmpty(valueItem.Value))
                {
                    return null;
                }

                expression = expression.Replace($"[{valueItem.Key}]", valueItem.Value);
            }

            try
            {
                // DataTable.Compute evaluates the text as a data-column expression. A result
                // outside the int range, or any parse or evaluation error, gives null.
                var dt = new DataTable();
                var result = dt.Compute(expression, "").ToString();
                var number = result.ParseDouble();
                return number < Int32.MaxValue && number > Int32.MinValue ? result : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Stores the checklist and its photos for recovery. Photo contents are included only when
        /// savePhotos is true.
        /// </summary>
        public void SaveRecoveryData(bool savePhotos = false)
        {
            ChecklistDataRecovery.Save(this.Checklist, this.ChecklistPhotos, savePhotos);
        }

        /// <summary>
        /// An item is required only when the template marks it required and the user may edit it.
        /// Items of other hold points are therefore never reported as missing.
        /// </summary>
        public bool GetIsRequired(APP_ChecklistTemplateItem templateItem)
        {
            return CanEditItem(templateItem) && templateItem.IsRequired;
        }

        public bool GetIsImageRequired(APP_ChecklistTemplateItem templateItem)
        {
            return CanEditItem(templateItem) && templateItem.ImageIsRequired;
        }

        /// <summary>
        /// Refreshes the bindings that depend on ControlPlan, ControlPlanItem or CurrentHoldPoint.
        /// </summary>
        private void UpdateHeaderTextInfo()
        {
            OnPropertyChanged(nameof(ShowInfoText));
            OnPropertyChanged(nameof(InfoText));
            OnPropertyChanged(nameof(InfoTextPrefix));
            OnPropertyChanged(nameof(InfoIcon));
        }

        /// <summary>
        /// Refreshes the bindings that depend on Closed or on the template's hold-point flag.
        /// </summary>
        private void UpdateStatusLabel()
        {
            OnPropertyChanged(nameof(StatusImageColor));
            OnPropertyChanged(nameof(StatusLabel));
            OnPropertyChanged(nameof(ShowStatusLabel));
        }
    }
}
