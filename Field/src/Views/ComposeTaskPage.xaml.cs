/*
 * Lets a user create, edit, respond to or reopen an unsent task. The work is split between this
 * page and a ComposeTaskViewModel, which every constructor creates before wiring TaskSent and
 * DataChanged, binding the view model, inflating the XAML and calling SetupUI. The form is rebuilt
 * from the view model each time DataChanged fires. It has a section for photos, responsible,
 * subject and location, then one for deadline, inspection plan and template properties, then one
 * for description and placement, and, for some tasks, an archive toggle. Template property entries
 * are tagged with their definition ID, so the page can find them again to toggle conditional
 * visibility or refresh BIM values. Child pages are subscribed when pushed and unsubscribed in
 * their Popped handlers, and closing always goes through CancelHandler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Field.Controls.Form;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.ModuleFileStore;
using Field.ModuleFileStore.Utilities;
using Field.Models;
using Field.Service;
using Field.ViewModels;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Common.Views.Popups;
using Common.Models;
using Field.Utilities;

namespace Field.Views
{
    public partial class ComposeTaskPage : ExtendedContentPage, IComposePage
    {
        /// <summary>
        /// Assigned first in every constructor, so AddEventHandlers, SetupUI and all handlers can
        /// assume it is set.
        /// </summary>
        private readonly ComposeTaskViewModel ViewModel;
        
        /// <summary>
        /// Invoked by ViewModel_SendHandler after a send and handed to SelectRegistrationTypePage.
        /// It may be null, so callers use a null-conditional invoke.
        /// </summary>
        public Action<RegistrationSentResult> RegistrationSentCallback { get; set; }
        
        /// <summary>
        /// Set of template property entry UIDs, as produced by GetFormEntryUID. It is replaced on
        /// every form build by GetAdditionalFieldsFormEntries and read by GetCustomPropertyEntries
        /// to pick those entries out of EditView.Items.
        /// </summary>
        HashSet<string> CustomPropertiesFormEntryUIDs;
        /// <summary>
        /// Set only by the edit constructor. When true, SetupUI leaves the toolbar title without
        /// the type-picker command.
        /// </summary>
        bool recovered;

        /// <summary>
        /// Assigned by SetupSafetyCategory during a form build, so it points at the entry from the
        /// most recent build that contained a safety category property.
        /// </summary>
        public RegistrationItemFormEntry SafetyCategoryEntry;
        /// <summary>
        /// Assigned by SetupSafetySubCategory. UpdateSafetySubCategory blanks this entry's display
        /// when the category changes.
        /// </summary>
        public RegistrationItemFormEntry SafetySubCategoryEntry;
        
        /// <summary> Edit task. </summary>
        public ComposeTaskPage(PostTask task, BimSelection selection = null, bool usePreviouslySelectedType = true, TaskAction associatedAction = null, bool recovered = false, ObservableCollection<DocumentFile> existingPhotos = null, APP_ControlPlanItem inspectionPoint = null, int? predefinedSafetyCategoryID = null)
        {
            // All optional arguments go straight to the view model; only selection and recovered
            // are also used by the page itself.
            ViewModel = new ComposeTaskViewModel(task, associatedAction, usePreviouslySelectedType, existingPhotos, inspectionPoint, recovered, predefinedSafetyCategoryID);

            // Handlers are attached before the location and photo assignments below, so changes
            // raised by those setters already reach the page.
            AddEventHandlers();

            if (selection != null)
            {
                // A null selection keeps whatever location the view model took from the task.
                ViewModel.Location = selection;
            }
            
            // For a BIM twin selection that carries a cube view screenshot, the screenshot is
            // turned into a JPEG photo file. Photos is then set to a new one-item collection in
            // place of whatever the view model held.
            if (selection?.TwinBIM == true && selection.CubeViewScreenshotBytes != null)
            {
                var photo = DependencyServiceFactory.PhotoUtil.CreatePhotoFile(selection.CubeViewScreenshotBytes, FileType.JpgImage);
                ViewModel.Photos = new ObservableCollection<DocumentFile>(new List<DocumentFile>{ photo });
            }
            // Cleared after the initial Location and Photos assignments, so the page starts with
            // the flag false whatever those setters did. SetupUI clears it once more after the
            // form is built.
            ViewModel.NewTask.LocationChanged = false;

            if (ViewModel.IsInspectionPointLocked)
            {
                // The inspection plan details command is created only for a locked inspection
                // point.
                ViewModel.InspectionPlanDetailsCommand = new ClickCommand(InspectionPlanDetails_Clicked);
            }

            // Stored before SetupUI, which reads it to decide whether the title opens the type
            // picker.
            this.recovered = recovered;
            // The order matters: view model, then XAML, then SetupUI. SetupUI uses EditView and
            // CommitMessageStackLayout, which exist only after InitializeComponent.
            this.SetViewModel(ViewModel);
            InitializeComponent();
            SetupUI();
        }

        /// <summary> Create new task. </summary>
        public ComposeTaskPage(RegistrationMode mode, BimSelection selection)
        {
            // The chosen mode is written to the shared ProjectCache settings before the view model
            // is constructed.
            ProjectCache.Instance.Settings.RegistrationMode = mode;
            ViewModel = new ComposeTaskViewModel(selection);
            AddEventHandlers();
            this.SetViewModel(ViewModel);
            InitializeComponent();
            SetupUI();
        }

        /// <summary> Open existing but unsent task (draft/outbox). </summary>
        public ComposeTaskPage(APP_Draft draft)
        {
            // Drafts and outbox items are both opened through this view model constructor; SetupUI
            // and the toolbar then tell them apart through IsDraft and IsInOutbox.
            ViewModel = new ComposeTaskViewModel(draft);
            AddEventHandlers();
            this.SetViewModel(ViewModel);
            InitializeComponent();
            SetupUI();
        }

        /// <summary> Respond to task or Mark as Fixed. </summary>
        public ComposeTaskPage(TaskCompactItem task, TaskActionEnum action)
        {
            // The action, such as a response or mark-as-fixed, decides the task's Action, which
            // GetEditItems uses, for example to relabel Description.
            ViewModel = new ComposeTaskViewModel(task, action);
            AddEventHandlers();
            this.SetViewModel(ViewModel);
            InitializeComponent();
            SetupUI();
        }

        /// <summary>
        /// DisposePage removes both subscriptions. Calling this twice without disposing would run
        /// each handler twice per event.
        /// </summary>
        private void AddEventHandlers()
        {
            ViewModel.TaskSent += ViewModel_SendHandler;
            ViewModel.DataChanged += ViewModel_DataChanged;
        }

        /// <summary>
        /// Rebuilds both the toolbar and the whole form. Entry objects, and the UID set, are
        /// recreated, so references taken from an earlier build no longer belong to the form shown.
        /// </summary>
        private void ViewModel_DataChanged(object sender, EventArgs e)
        {
            SetupToolbarItems();
            SetupFormViewItems();
        }

        /// <summary>
        /// Opens the registration type picker as a popup, on the main thread because it may show an
        /// alert first. For a task that is not attached to a checklist, allowedTemplates stays null
        /// and is passed on as null.
        /// </summary>
        private void ToolbarTitleClicked()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                List<APP_TaskTemplate> allowedTemplates = null;
                if (ViewModel.AttachedToChecklist)
                {
                    // The checklist template is looked up in cached configuration. If it is
                    // missing, the user is alerted and no picker opens.
                    var checklistTemplate = ProjectCache.Instance.ChecklistConfiguration.GetTemplateByTemplateID(ViewModel.NewTask.ChecklistTemplateID);
                    if (checklistTemplate == null)
                    {
                        await DisplayAlert(L.T("Project configuration is updating"), L.T("Please try again later."), L.T("OK"));
                        return;
                    }
                    var controlPlanItem = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromChecklist(checklistTemplate.TypeID).Item1;
                    // The discipline comes from the control plan item linked to the checklist's
                    // type. When there is no such item, the checklist template's WorkflowID is
                    // used instead.
                    var disciplineId = controlPlanItem?.DisciplineID ?? checklistTemplate.WorkflowID;
                    allowedTemplates = ProjectCache.Instance.TaskConfiguration.GetAllowedTemplatesForAttachedChecklist(disciplineId);
                    // A safety checklist allows only safety issue templates. Any other checklist
                    // excludes both safety issues and safety observations.
                    if (checklistTemplate.IsSafetyChecklist)
                    {
                        allowedTemplates = allowedTemplates.FindAll(x => x.IsSafetyIssue);
                    }
                    else
                    {
                        allowedTemplates = allowedTemplates.FindAll(x => !x.IsSafetyIssue && !x.IsSafetyObservation);
                    }
                }
                // The fifth argument is true for checklist-attached tasks and drafts.
                // ConfirmBeforeSelection mirrors IsChanged, and the current task and photos are
                // handed to the picker along with this page as parent.
                var selectPage = new SelectRegistrationTypePage(ViewModel.Template?.TypeID, RegistrationType.Task, ViewModel.Location, RegistrationSentCallback, ViewModel.AttachedToChecklist || ViewModel.IsDraft, allowedTemplates, ViewModel.PredefinedSafetyCategoryID)
                {
                    ParentPage = this,
                    ConfirmBeforeSelection = ViewModel.IsChanged,
                    ExistingTask = ViewModel.NewTask,
                    ExistingPhotos = ViewModel.Photos
                };
                await Navigation.PushPopupAsyncFixed(selectPage, true);
            });
        }

        /// <summary>
        /// Marks the view model as modified, which makes CancelHandler ask what to do with the
        /// changes instead of closing straight away.
        /// </summary>
        public void SetIsChanged()
        {
            ViewModel.IsChanged = true;
        }

        public bool IsChanged => ViewModel.IsChanged;

        /// <summary>
        /// Completes the page after InitializeComponent. It runs once per construction, while
        /// toolbar and form are rebuilt again on every DataChanged.
        /// </summary>
        private void SetupUI()
        {
            // The form header is removed only for a new task that is neither attached to a
            // checklist nor tied to a locked inspection point.
            if (ViewModel.IsNew && !ViewModel.AttachedToChecklist &&
                !ViewModel.IsInspectionPointLocked)
            {
                RemoveFormViewHeader();
            }

            SetupToolbarItems();
            
            SetupFormViewItems();
            
            // The guard keeps a second tap recognizer from being added if this runs again on the
            // same layout.
            if (!CommitMessageStackLayout.GestureRecognizers.Any())
            {
                CommitMessageStackLayout.GestureRecognizers.Add(
                        new TapGestureRecognizer
                        {
                            Command = new ClickCommand(CommitMessageTapped)
                        }
                    );
            }
            
            // The title opens the type picker only for a brand-new task that is not a draft, not
            // in the outbox and not recovered.
            if (ViewModel.IsNew && !ViewModel.IsDraft && !ViewModel.IsInOutbox && !recovered)
                this.SetToolbarTitleCommand(new ClickCommand(ToolbarTitleClicked));

            NavigationPage.SetBackButtonTitle(this, L.T("Back"));

            // Cleared after the form is built, so setting up entries, such as BIM property values,
            // does not leave the flag set.
            ViewModel.NewTask.LocationChanged = false;
        }

        private void SetupFormViewItems()
        {
            // Assigning Items replaces every section. GetEditItems also resets
            // CustomPropertiesFormEntryUIDs, while the safety entry fields are reassigned only
            // when the template still has those properties.
            EditView.Items = GetEditItems();
        }

        /// <summary>
        /// Builds the full toolbar from scratch on each call. On iOS a close button comes first,
        /// and the send and draft actions appear only when SendButtonEnabled is true.
        /// </summary>
        private void SetupToolbarItems()
        {
            var toolbarItems = new List<ExtendedToolbarItem>();
            
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The close button runs CancelHandler, the same path as the hardware back button.
                var cancelButton = ToolbarExtensions.CreateCloseButton(new ClickCommand(CancelHandler), true, true);
                toolbarItems.Add(cancelButton);
            }

            // When sending is disabled, no send or draft action is added, so outside iOS the
            // toolbar is empty.
            if (ViewModel.SendButtonEnabled)
            {
                var sendButton = new ExtendedToolbarItem
                {
                    Text = ViewModel.SendLabel,
                    IconImageSource = (FileImageSource)"Send.png",
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1,
                    Command = ViewModel.SendCommand
                };               
                toolbarItems.Add(sendButton);
                    
                // All three labels run SaveAsDraft: "Save changes" for a draft, "Move to drafts"
                // for an outbox item, and "Save draft" otherwise.
                var saveAsDraftButton = new ExtendedToolbarItem
                {
                    Text = L.T("Save draft"),
                    Order = ToolbarItemOrder.Secondary,
                    Command = new ClickCommand(ViewModel.SaveAsDraft)
                };

                if (ViewModel.IsDraft)
                {
                    saveAsDraftButton.Text = L.T("Save changes");
                }
                else if (ViewModel.IsInOutbox)
                {
                    saveAsDraftButton.Text = L.T("Move to drafts");
                }
                toolbarItems.Add(saveAsDraftButton);
            }

            // Replaces the page's toolbar items with this list as a whole.
            SetToolbarItems(toolbarItems);
        }

        private void RemoveFormViewHeader()
        {
            // Both the template and the header object are cleared so that neither is rendered.
            EditView.HeaderTemplate = null;
            EditView.Header = null;
        }

        /// <summary>
        /// Shared by the iOS close button and the hardware back button. Labels are localized once
        /// up front because the sheet returns the chosen label text, and each branch compares
        /// against these same strings.
        /// </summary>
        private async void CancelHandler()
        {
            var discardChanges = L.T("Discard changes");
            var saveChanges = L.T("Save changes");
            var moveToDrafts = L.T("Move to drafts");
            var deleteDraft = L.T("Delete draft");
            var saveDraft = L.T("Save draft");
            var cancel = L.T("Cancel");

            var isCancelling = false;
            // The page closes without asking when nothing changed or no type is set, meaning
            // HasType is false, the task is null or its TypeID is 0. Recovery data is discarded in
            // that case.
            if (!ViewModel.IsChanged ||
                !ViewModel.HasType ||
                ViewModel.NewTask == null ||
                ViewModel.NewTask.TypeID == 0)
            {
                TaskDataRecovery.Clear();
                await Navigation.PopModalAsyncFixed(true);
                return;
            }
            else
            {
                // A draft offers Cancel, Discard or Save changes. Saving calls SaveAsDraft and
                // does not pop the page here.
                if (ViewModel.IsDraft)
                {
                    var message = L.T("Do you want to save changes to your draft?");
                    var response = await this.DisplayActionSheetFixed(message, cancel, discardChanges, saveChanges);

                    if (response == saveChanges)
                    {
                        ViewModel.SaveAsDraft();
                    }
                    else if (response == discardChanges)
                    {
                        await Navigation.PopModalAsyncFixed(true);
                    }
                    else
                    {
                        // Any other answer, including Cancel or dismissing the sheet, keeps the
                        // page open and leaves the recovery data in place.
                        isCancelling = true;
                    }
                }
                else
                {
                    var message = L.T("Do you want to save your changes?");
                    if (ViewModel.IsInOutbox)
                    {
                        // An outbox item has four choices. "Save changes" validates and sends
                        // rather than saving a draft, and "Move to drafts" saves it as a draft.
                        var response = await this.DisplayActionSheetFixed(message, cancel, discardChanges, moveToDrafts, saveChanges);
                        if (response == moveToDrafts)
                        {
                            ViewModel.SaveAsDraft();
                        }
                        else if (response == saveChanges)
                        {
                            await ViewModel.ValidateAndSend();
                        }
                        else if (response == discardChanges)
                        {
                            await Navigation.PopModalAsyncFixed(true);
                        }
                        else
                        {
                            isCancelling = true;
                        }
                    }
                    else
                    {
                        // A new, unsaved task is offered "Delete draft", which only pops the page
                        // without saving, or "Save draft".
                        var response = await this.DisplayActionSheetFixed(message, cancel, deleteDraft, saveDraft);
                        if (response == deleteDraft)
                        {
                            await Navigation.PopModalAsyncFixed(true);
                        }
                        else if (response == saveDraft)
                        {
                            ViewModel.SaveAsDraft();
                        }
                        else
                        {
                            isCancelling = true;
                        }
                    }
                }
            }

            // Recovery data is cleared after every choice except cancelling, including after
            // saving or sending.
            if (!isCancelling)
            {
                TaskDataRecovery.Clear();
            }
        }

        /// <summary>
        /// Builds the form sections in display order. Building also rebinds the custom property UID
        /// set and, when present, the safety entries.
        /// </summary>
        private List<FormSection> GetEditItems()
        {
            // A Reject or RejectCloseRfi action relabels the description field as "Reason".
            var isRejectAction = ViewModel.NewTask.Action == TaskActionEnum.Reject ||
                         ViewModel.NewTask.Action == TaskActionEnum.RejectCloseRfi;

            // Kept in a variable so the safety observation branch below can make it inert after
            // the sections are built.
            var responsibleEntry = new NavigateMultiLineFormEntry(ViewModel, "ResponsibleNameFormatted", "ShowResponsible", null)
            {
                Label = L.T("Responsible"),
                IsRequired = true,
                Clicked = Responsible_Tapped
            };

            var formSections = new List<FormSection>();
            formSections.Add(new FormSection
            {
                Children = new List<FormEntry>
                {
                    new PhotoFormEntry(this, ViewModel, "Photos", "ShowPhotos", null, FieldUtilities.GetPhotoFormActions())
                    {
                        // Extra photo actions come from FieldUtilities.GetPhotoFormActions and are
                        // handled in PhotoFormEntry_AdditionalChoiceClicked. Each deleted
                        // attachment is reported to the view model.
                        AdditionalChoiceClicked = PhotoFormEntry_AdditionalChoiceClicked,
                        ItemDeleted = (DocumentFile deletedDocument) =>
                        {
                            ViewModel.OnDocumentAttachmentDeleted(deletedDocument);
                        },
                        SecondaryLabel = L.T("Attach file"),
                        SecondaryIcon = (FileImageSource)"Attachment.png"
                    },
                    responsibleEntry,
                    new NavigateFormEntry(ViewModel, "Title", "ShowTitle", null)
                    {
                        Label = L.T("Subject"),
                        CellAccessory = AccessoryType.None,
                        Clicked = TaskTitleClicked,
                        IsRequired = true
                    },
                    new NavigateMultiLineFormEntry(ViewModel, "LocationTextFormatted", "ShowLocation", "LocationRequired")
                    {
                        Label = L.T("Location"),
                        Clicked = Drawing_Clicked
                    }
                }
            });

            // The deadline, inspection plan and template property entries, built by
            // GetAdditionalFieldsFormEntries, which also refreshes the UID set.
            formSections.Add(new FormSection
            {
                Children = GetAdditionalFieldsFormEntries()
            });

            formSections.Add(new FormSection
            {
                Children = new List<FormEntry>
                {
                    new TextMultiLineFormEntry(ViewModel, "Description", "")
                    {
                        // The description is required only for a task whose Action is New and
                        // whose template requires it. A missing template counts as not required.
                        Label = isRejectAction ? L.T("Reason") : L.T("Description"),
                        IsRequired = ViewModel.NewTask?.Action == TaskActionEnum.New && (ViewModel.Template?.IsDescriptionRequired ?? false),
                        MinimumLines = 3
                    },
                    new TextFormEntry(ViewModel, "Placement", "ShowPlacement")
                    {
                        Label = L.T("Placement"),
                        IsTitle = true
                    }
                }
            });

            // For a safety observation the responsible row is greyed out, shows no accessory and
            // has no tap handler. Responsible_Tapped returns early as well.
            if (ViewModel.IsSafetyObservation)
            {
                responsibleEntry.Clicked = null;
                responsibleEntry.CellAccessory = AccessoryType.None;
                responsibleEntry.TextColor = Color.Gray;
            }

            // The option to archive the linked observation appears only for tasks created from a
            // safety observation.
            if (ViewModel.IsCreatedFromSafetyObservation)
            {
                formSections.Add(new FormSection
                {
                    Children = new List<FormEntry>
                    {
                        new BoolFormEntry(ViewModel, "ArchiveAssociatedSafetyObservation", null)
                        {
                            Label = L.T("Archive linked observation")
                        }
                    }
                });
            }
            
            return formSections;
        }

        private void PhotoFormEntry_AdditionalChoiceClicked(PhotoFormEntry photoFormEntry,
                                                            ActionSheetItem item,
                                                            Action<List<DocumentFile>> edit,
                                                            Action<List<DocumentFile>> finish)
        {
            // item.Data is expected to hold a PhotoFormActionType. Actions other than the two
            // handled here do nothing.
            var additionalChoice = (FieldUtilities.PhotoFormActionType)item.Data;
            switch (additionalChoice)
            {
                case FieldUtilities.PhotoFormActionType.AnnotateDrawing:
                    // Takes a drawing screenshot starting from the last capture location. The
                    // files go to the photo entry through edit, and the location is kept for the
                    // next capture.
                    RegistrationUtilities.TakeDrawingScreenshot(this, ViewModel.ScreenCaptureLocation, (List<DocumentFile> documentFiles, BimSelection location) =>
                    {
                        edit(documentFiles);
                        ViewModel.ScreenCaptureLocation = location;
                    });
                    break;
                case FieldUtilities.PhotoFormActionType.ChooseFromFileStore:
                    // The file store picker receives the current photos and reports its result
                    // through finish. It is pushed modally without awaiting.
                    var page = FileStoreUtilities.GetFileStoreFilePickerPage(ViewModel.Photos, finish);
                    Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page), true, false);
                    break;
                default:
                    break;
            }
        }

        private void TaskTitleClicked()
        {
            // The quick fields popup is seeded with the current responsible and title.
            var page = new Views.Popups.QuickFieldsPage(ViewModel.Responsible, ViewModel.Title);
            page.ItemSelected += QuickFieldPage_ItemSelected;
            page.Popped += QuickFieldPage_Popped;

            Navigation.PushPopupAsyncFixed(page, true);
        }

        /// <summary>
        /// Detaches both handlers when the popup closes, so each opening subscribes once and
        /// releases once.
        /// </summary>
        void QuickFieldPage_Popped(object sender, EventArgs e)
        {
            var page = (Views.Popups.QuickFieldsPage)sender;
            page.ItemSelected -= QuickFieldPage_ItemSelected;
            page.Popped -= QuickFieldPage_Popped;
        }

        private async void QuickFieldPage_ItemSelected(object sender, string e)
        {
            // The popup is closed first. A null selection leaves the title unchanged.
            await Navigation.PopPopupAsyncFixed(true);
            if(e != null)
                ViewModel.Title = e;
        }

        private async void Responsible_Tapped()
        {
            // Matches the disabled responsible row: safety observations cannot change their
            // responsible.
            if (ViewModel.IsSafetyObservation)
            {
                return;
            }
            // The picker gets the view model's responsible list along with the task's current role
            // and work description IDs.
            var page = new SelectResponsiblePage(ViewModel.GetResponsibleList(), ViewModel.NewTask.ResponsibleRoleID, ViewModel.NewTask.WorkDescriptionID);
            page.ItemSelected += SelectResponsiblePage_OnSelected;
            page.Popped += SelectResponsiblePage_OnPopped;
            await Navigation.PushAsyncFixed(page, true);
        }

        private void SelectResponsiblePage_OnPopped(object sender, EventArgs e)
        {
            var page = (SelectResponsiblePage)sender;
            page.ItemSelected -= SelectResponsiblePage_OnSelected;
            page.Popped -= SelectResponsiblePage_OnPopped;
        }

        /// <summary>
        /// Stores the pick, marks the task changed and pops the picker without awaiting. If an
        /// inspection plan is set that the new role cannot use, the plan is cleared to ID 0. For a
        /// new RFI, conditional property visibility is recomputed.
        /// </summary>
        private void SelectResponsiblePage_OnSelected(object sender, APP_Subordinate responsible)
        {           
            ViewModel.Responsible = responsible;
            ViewModel.IsChanged = true;
            Navigation.PopAsyncFixed(true);
            if (ViewModel.IsInspectionPlanSet && !ControlPlanUtilities.CanRoleUseInspectionPlan(responsible.Role, ViewModel.NewTask.InspectionPlanItemID))
            {
                ViewModel.SetInspectionPlan(0, false);
            }
            if (ViewModel.IsNew && ViewModel.IsRfi)
            {
                UpdateTemplateConditionalItems();
            }
        }

        private async void InspectionPlan_Clicked()
        {
            // A locked inspection point cannot be changed, so tapping does nothing.
            if (ViewModel.IsInspectionPointLocked)
            {
                return;
            }
            // The picker is filtered by the responsible's work package and discipline. Both are
            // null when no responsible or role is set.
            var workPackageId = ViewModel.Responsible?.Role?.WorkPackageID;
            var disciplineId = ViewModel.Responsible?.Role?.DisciplineID;
            var page = new SelectInspectionPlanPage(InspectionPlan_Saved, ViewModel.NewTask.InspectionPlanItemID, workPackageId, disciplineId);
            await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page), true, false);
        }

        private async void InspectionPlanDetails_Clicked()
        {
            // Shows the details of the task's current inspection plan item in a popup.
            var popup = new Views.Popups.ControlPlanItemDetails(ViewModel.NewTask.InspectionPlanItemID);
            await Navigation.PushPopupAsyncFixed(popup, true);
        }

        private async void Drawing_Clicked()
        {
            // Opens the drawing in location-selection mode, starting from LocationClone.
            var page = new DrawingPage(ViewModel.LocationClone, Mode.SelectLocation, true, true);
            page.LocationSelected += DrawingPage_OnLocationSelected;
            page.Popped += DrawingPage_OnPopped;
            await Navigation.PushAsyncFixed(page, true);
        }

        private void DrawingPage_OnPopped(object sender, EventArgs e)
        {
            var page = (DrawingPage) sender;
            page.LocationSelected -= DrawingPage_OnLocationSelected;
            page.Popped -= DrawingPage_OnPopped;
        }

        /// <summary>
        /// Pops the drawing page, marks the task changed and applies the selection. For a BIM twin
        /// selection with a screenshot, a new collection holding the old photos plus the screenshot
        /// is assigned, or a one-item collection when Photos is null. BIM property entries are
        /// refreshed last.
        /// </summary>
        private void DrawingPage_OnLocationSelected(object sender, BimSelection selection)
        {
            Navigation.PopAsyncFixed(true);
            ViewModel.IsChanged = true;
            ViewModel.Location = selection;
            if (selection?.TwinBIM == true && selection.CubeViewScreenshotBytes != null)
            {
                var photo = DependencyServiceFactory.PhotoUtil.CreatePhotoFile(selection.CubeViewScreenshotBytes, FileType.JpgImage);
                if (ViewModel.Photos != null)
                {
                    var items = ViewModel.Photos.ToList();
                    items.Add(photo);
                    ViewModel.Photos = new ObservableCollection<DocumentFile>(items);
                }
                else
                {
                    ViewModel.Photos = new ObservableCollection<DocumentFile>(new List<DocumentFile> { photo });
                }
            }
            UpdateBimProperties(selection);
        }

        /// <summary>
        /// Rewrites every BIM property entry in the current form from the new selection. An element
        /// property whose key matches an entry's ValueDefinition supplies the value, for example
        /// key "X" with value "12" gives that entry "12". A missing key writes null to both the
        /// view model and the entry.
        /// </summary>
        private void UpdateBimProperties(BimSelection selection)
        {
            var customPropertyEntries = GetCustomPropertyEntries();
            var bimPropertyTaskEntries = customPropertyEntries.OfType<BIMPropertyTaskEntry>();
            foreach (var entry in bimPropertyTaskEntries)
            {
                var bimPropertyValue = GetBimPropertyValue(selection, entry.PropertyDefinition);
                ViewModel.SetPropertyValue(bimPropertyValue, entry.PropertyDefinition);
                entry.Value = bimPropertyValue;
            }
        }

        /// <summary>
        /// Called by SelectInspectionPlanPage. It stores the chosen item's ID, marks the task
        /// changed and closes the modal picker.
        /// </summary>
        private void InspectionPlan_Saved(APP_ControlPlanItem item)
        {
            ViewModel.SetInspectionPlan(item.ID, false);
            ViewModel.IsChanged = true;
            Navigation.PopModalAsyncFixed(true);
        }

        private void CommitMessageTapped()
        {
            // A task with a TaskID of zero or less has no report to show, so the tap is ignored.
            if (ViewModel.NewTask.TaskID <= 0)
                return;

            // The report opens modally with review status shown, and its events are detached again
            // when it pops.
            var page = new ReportPage(new ReportViewModel(ViewModel.NewTask.TaskID)
            {
                IsModal = true,
                ShowReviewStatus = true
            });
            page.OKClicked += ReportPage_OKClicked;
            page.Popped += ReportPage_OnPopped;
            Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page), true, false);
        }
        
        private void ReportPage_OnPopped(object sender, EventArgs e)
        {
            var page = (ReportPage) sender;
            page.OKClicked -= ReportPage_OKClicked;
            page.Popped -= ReportPage_OnPopped;
        }

        /// <summary>
        /// Takes the last revision ID from the report's view model, or 0 if the sender is not a
        /// ReportPage or has no view model, then closes the report.
        /// </summary>
        private void ReportPage_OKClicked(object sender, EventArgs e)
        {
            var page = sender as ReportPage;
            var model = page?.ViewModel;
            ViewModel.SetLastRevisionID(model?.ReportLastRevisionID ?? 0);
            Navigation.PopModalAsyncFixed(true);
        }

        private void ShowTemplateConditionalItems(ViewPropertyDefinition pd)
        {
            // Only an Enum property whose children exist and are all Conditional drives
            // visibility. An Enum with two Conditional children triggers a recompute, while one
            // with no children or mixed child types does nothing.
            var isConditionalProperty = pd.ValueType == PropertyTypeEnum.Enum && (pd.Children?.Any() ?? false)
                                        && pd.Children.All(x => x.ValueType == PropertyTypeEnum.Conditional);
            if (!isConditionalProperty)
            {
                return;
            }

            UpdateTemplateConditionalItems();
        }

        private void UpdateTemplateConditionalItems()
        {
            // Does nothing when the form has no template property entries.
            var customPropertyFormEntries = GetCustomPropertyEntries();
            if (customPropertyFormEntries.Any())
            {
                ShowVisibleItemsOnly(customPropertyFormEntries);
            }
        }

        private List<FormEntry> GetCustomPropertyEntries()
        {
            // Flattens all sections, treating null Children as empty, and keeps entries whose UID
            // is in the custom set. The deadline and inspection plan entries are not in that set.
            var entriesWithUID = EditView.Items.SelectMany(x => x.Children ?? new List<FormEntry>())
                .Where(x => CustomPropertiesFormEntryUIDs.Contains(x.UID));
            return entriesWithUID.ToList();
        }

        private void ShowVisibleItemsOnly(List<FormEntry> entries)
        {
            // The EditView's visibility-change handling is turned off while entries are toggled
            // and turned back on afterwards, and the list is notified at most once at the end.
            EditView.IsVisibleChangedHandlerEnabled = false;

            var shouldNotifyItemsChanged = false;
            // Keyed by the same UID string the entries carry. For example, if definitions 5 and 7
            // are visible and the entries are 5, 6 and 7, only entry 6 is hidden. If it was
            // already hidden, nothing is notified.
            var visiblePropertyDefinitions = ViewModel.GetVisiblePropertyDefinitions().ToLookup(GetFormEntryUID);
            foreach (var entry in entries)
            {
                var shouldBeVisible = visiblePropertyDefinitions.Contains(entry.UID);
                if (shouldBeVisible != entry.Visible)
                {
                    shouldNotifyItemsChanged = true;
                    entry.Visible = shouldBeVisible;
                }
            }

            EditView.IsVisibleChangedHandlerEnabled = true;

            if (shouldNotifyItemsChanged)
            {
                EditView.NotifyItemsChanged();
            }
        }

        /// <summary>
        /// The deadline and inspection plan entries, then the template's property fields,
        /// remembered as the custom properties' entries.
        /// </summary>
        private List<FormEntry> GetAdditionalFieldsFormEntries()
        {
            var formEntries = GetPropertyDefinitionFormEntries();
            // The set is built from the template property entries alone, before the deadline and
            // inspection plan entries are added, so those two are never treated as custom.
            CustomPropertiesFormEntryUIDs = new HashSet<string>(formEntries.Select(e => e.UID));
            // The deadline entry is required when the template says so and is shown per
            // ShowDeadline. Its minimum date is read through a delegate at pick time, and each
            // change is written directly to ViewModel.Deadline.
            var deadlineEntry = new RegistrationItemFormEntry
            {
                Label = L.T("Deadline"),
                Value = new RegistrationItemData { Type = RegistrationItemData.ValueType.Date, DateValue = ViewModel.Deadline },
                IsRequired = ViewModel.Template?.IsDeadlineRequired ?? false,
                Visible = ViewModel.ShowDeadline,
                GetMinimumDate = () => ViewModel.DeadlineMinimumDate,
                DateChanged = (DateTime? date) => ViewModel.Deadline = date
            };
            var inspectionPlanEntry = new NavigateFormEntry(ViewModel, "InspectionPlanName", "ShowInspectionPlan", null)
            {
                Label = L.T("Inspection plan"),
                Clicked = InspectionPlan_Clicked
            };
            // Order in the section: deadline, inspection plan, then template properties in
            // definition order.
            return new List<FormEntry> { deadlineEntry, inspectionPlanEntry }.Concat(formEntries).ToList();
        }

        private List<FormEntry> GetPropertyDefinitionFormEntries()
        {
            var formEntries = new List<FormEntry>();

            var showProperties = ViewModel.ShowProperties;
            var showRequiredOnCloseProperties = ViewModel.ShowRequiredOnCloseProperties();
            // Only active, undeleted definitions are considered. All of them are shown when
            // ShowProperties is true. Otherwise only IsRequiredOnClose ones are shown, and only if
            // ShowRequiredOnCloseProperties is true; with both false, none are shown.
            var propertyDefinitions = ViewModel.GetPropertyDefinitions().Where(p => p.IsActive && !p.IsDeleted).Where(p => showProperties || (showRequiredOnCloseProperties && p.IsRequiredOnClose));
            foreach (var pd in propertyDefinitions)
            {
                // A definition is required if it is flagged required, or if it is required on
                // close while those properties are being shown.
                var isRequired = pd.IsRequired || (showRequiredOnCloseProperties && pd.IsRequiredOnClose);
                FormEntry formEntry = null;
                switch (pd.ValueType)
                {
                    case PropertyTypeEnum.Text:
                    case PropertyTypeEnum.Integer:
                    case PropertyTypeEnum.Float:
                    case PropertyTypeEnum.Date:
                    case PropertyTypeEnum.Enum:
                    case PropertyTypeEnum.Color:
                    case PropertyTypeEnum.DateTime:
                    case PropertyTypeEnum.MultiSelectList:
                    case PropertyTypeEnum.Person:
                    case PropertyTypeEnum.MultiSelectPerson:
                    case PropertyTypeEnum.ProjectCompany:
                    case PropertyTypeEnum.Severity:
                        // These types share the generic entry. Any type not listed in this switch
                        // gets no entry.
                        formEntry = GetPropertyEntry(pd, isRequired);
                        break;
                    case PropertyTypeEnum.SafetySubcategory:
                        formEntry = GetPropertyEntry(pd, isRequired);
                        // GetPropertyEntry always returns a RegistrationItemFormEntry, so these
                        // casts hold. The safety entries are also registered with the view model
                        // and the page fields.
                        SetupSafetySubCategory(pd, (RegistrationItemFormEntry)formEntry);
                        break;
                    case PropertyTypeEnum.SafetyCategory:
                        formEntry = GetPropertyEntry(pd, isRequired);
                        SetupSafetyCategory(pd, (RegistrationItemFormEntry)formEntry);
                        break;
                    case PropertyTypeEnum.BimElementProperty:
                        // BIM element properties get a read-only style entry and ignore
                        // isRequired.
                        formEntry = GetBimPropertyEntry(pd);
                        break;
                }
                if (formEntry != null)
                {
                    // The definition ID becomes the UID, the same key used by
                    // CustomPropertiesFormEntryUIDs and ShowVisibleItemsOnly.
                    formEntry.UID = GetFormEntryUID(pd);
                    formEntries.Add(formEntry);
                }
            }

            return formEntries;
        }
        
        public void SetupSafetySubCategory(ViewPropertyDefinition pd, RegistrationItemFormEntry formEntry)
        {
            // Records the subcategory definition and entry so UpdateSafetySubCategory can blank
            // them when the category changes.
            ViewModel.SafetySubCategoryPropertyDefinition = pd;
            SafetySubCategoryEntry = formEntry;
        }

        public void SetupSafetyCategory(ViewPropertyDefinition pd, RegistrationItemFormEntry formEntry)
        {
            // Records the category definition and entry. Without a predefined category ID, nothing
            // else happens.
            ViewModel.SafetyCategoryPropertyDefinition = pd;
            SafetyCategoryEntry = formEntry;
            
            if (ViewModel.PredefinedSafetyCategoryID == null)
            {
                return;
            }
            
            if (ViewModel.AttachedToChecklist) {
                // A predefined category is locked only when the task is attached to a checklist.
                SafetyCategoryEntry.IsReadOnly = true;
            }
                
            var propertyValue = ViewModel.GetPropertyValue(ViewModel.SafetyCategoryPropertyDefinition, true);
            // Forces the predefined category: the selection becomes that ID's string via LYield,
            // the stored value is cleared, and the display text is recomputed from the new
            // selection before being pushed to the entry.
            propertyValue.ListSelectionValues = YieldExtension.LYield(ViewModel.PredefinedSafetyCategoryID.ToString());
            propertyValue.StoredValue = null;
            propertyValue.DisplayValue = ViewModel.GetPropertyDisplayValue(ViewModel.SafetyCategoryPropertyDefinition);
            SafetyCategoryEntry.UpdateDisplayValue(ViewModel.GetPropertyListValue(ViewModel.SafetyCategoryPropertyDefinition));
        }

        private FormEntry GetPropertyEntry(ViewPropertyDefinition viewPropertyDefinition, bool isRequired)
        {
            var entry = new RegistrationItemFormEntry
            {
                Label = viewPropertyDefinition.Name,
                Value = GetPropertyEntryValue(viewPropertyDefinition),
                IsRequired = isRequired
            };
            // Each callback captures this entry and its definition, so one handler method serves
            // every property row.
            entry.InfoClicked = () => { PropertyEntry_InfoClicked(viewPropertyDefinition); };
            entry.TextValueChanged = (RegistrationItemTextData v) => PropertyEntry_TextChanged(entry, viewPropertyDefinition, v);
            entry.SegmentedControlValueChanged = (v) => PropertyEntry_SegmentedValueChanged(entry, viewPropertyDefinition, v);
            entry.ListButtonClicked = () => PropertyEntry_DataValueClicked(entry, viewPropertyDefinition);
            entry.DateChanged = (DateTime? date) => PropertyEntry_DateChanged(entry, date, viewPropertyDefinition);
            return entry;
        }

        private RegistrationItemData GetPropertyEntryValue(ViewPropertyDefinition viewPropertyDefinition)
        {
            // Packs the view model's display string, the cell type, the help flag and the date
            // value into the entry's data.
            var stringValue = ViewModel.GetPropertyDisplayValue(viewPropertyDefinition);
            var value = new RegistrationItemData
            {
                Type = TaskUtilities.ToCellValueType(viewPropertyDefinition.ValueType),
                Value = stringValue,
                HasHelpTextOrDocument = TaskUtilities.HasHelpTextOrDocument(viewPropertyDefinition),
                DateValue = ViewModel.GetPropertyDateValue(viewPropertyDefinition)
            };
            var optionsList = ComposeTaskViewModel.GetSegmentedControlOptions(viewPropertyDefinition);
            // Segmented options are used only when FieldUtilities.CanShowSegmentedControl accepts
            // them. Otherwise the list is left empty.
            value.ListOptions = FieldUtilities.CanShowSegmentedControl(optionsList) ? optionsList : new List<SegmentedControlOption>();
            
            return value;
        }

        private void PropertyEntry_TextChanged(RegistrationItemFormEntry entry, ViewPropertyDefinition viewPropertyDefinition, RegistrationItemTextData e)
        {
            // Typed text goes straight to the view model. The entry already shows it, so no
            // display refresh is done.
            ViewModel.SetPropertyValue(e.NewTextValue, viewPropertyDefinition);
        }

        private void PropertyEntry_SegmentedValueChanged(RegistrationItemFormEntry Entry, ViewPropertyDefinition vpd, SegmentedControlOption selectedOption)
        {
            // Re-selecting the current option is ignored, so the value is not written again and
            // visibility is not recomputed.
            if (string.Equals(selectedOption?.ID, Entry.Value.Value)) {
                return;
            }
            
            var data = selectedOption?.Data;
            // The entry keeps the option's ID while the view model stores its Data. A Color value
            // is stored directly, and any other type as a one-item list.
            Entry.Value.Value = selectedOption?.ID;
            
            if (vpd.ValueType == PropertyTypeEnum.Color) {
                ViewModel.SetPropertyValue(data, vpd);
            }
            else {
                ViewModel.SetListPropertyValue(new string[] { data }, vpd);
            }

            // Some options switch conditional properties on or off, so visibility is checked after
            // each change.
            ShowTemplateConditionalItems(vpd);
        }
        
        private async void PropertyEntry_DataValueClicked(RegistrationItemFormEntry entry, ViewPropertyDefinition propertyDefinition)
        {
            if (propertyDefinition.ValueType == PropertyTypeEnum.SafetySubcategory)
            {
                // A subcategory can only be picked after a category is chosen. A missing category
                // value or selection triggers an alert instead of the picker.
                if (ViewModel.GetPropertyValue(ViewModel.SafetyCategoryPropertyDefinition, false)?.ListSelectionValues == null)
                {
                    AppUtils.DisplayAlert(null, L.T("Please choose a safety category first"), null);
                    return;
                }
            }

            // The accept button appears only for multi-select lists, where several items are
            // confirmed at once.
            var page = new SelectItemPopupPage(propertyDefinition.Name,
                                               ViewModel.GetListItems(propertyDefinition), 
                                               new SelectItemPopupPage.Configuration
                                               {
                                                   OrderBy = SortType.None,
                                                   ShowCancelButton = true,
                                                   ShowAcceptButton = TaskUtilities.IsMultiSelectList(propertyDefinition)
                                               });

            // Each of the three outcome handlers calls CleanUp first, so whichever event fires
            // detaches all three.
            void CleanUp()
            {
                page.Cancelled -= cancelledHandler;
                page.ItemSelected -= itemSelectedHandler;
                page.ItemsSelected -= itemsSelectedHandler;
            }
            
            void cancelledHandler(object sender, EventArgs args)
            {
                CleanUp();
            }
            
            void itemSelectedHandler(object sender, ListItem args)
            {
                CleanUp();
                // A single pick is passed as one MatchName, and a multi-pick as an array of
                // MatchNames.
                List_ItemSelected(entry, propertyDefinition, args.MatchName);
            }
            
            void itemsSelectedHandler(object sender, List<ListItem> args)
            {
                CleanUp();
                List_ItemSelected(entry, propertyDefinition, args.Select(x => x.MatchName).ToArray());
            }

            page.ItemSelected += itemSelectedHandler;
            page.ItemsSelected += itemsSelectedHandler;
            page.Cancelled += cancelledHandler;

            await Navigation.PushPopupAsyncFixed(page, true);
        }

        private void List_ItemSelected(RegistrationItemFormEntry entry, ViewPropertyDefinition propertyDefinition, params string[] selectedValues)
        {
            // Closes the picker without awaiting, stores the selection and refreshes the entry
            // from the view model's list value.
            Navigation.PopPopupAsyncFixed(true);
            
            ViewModel.SetListPropertyValue(selectedValues, propertyDefinition);
            var value = ViewModel.GetPropertyListValue(propertyDefinition);
            entry.UpdateDisplayValue(value);
            
            if (propertyDefinition.ValueType == PropertyTypeEnum.SafetyCategory)
            {
                // A new category invalidates the current subcategory, so it is blanked.
                UpdateSafetySubCategory();
            }
            
            ShowTemplateConditionalItems(propertyDefinition);
        }

        private void UpdateSafetySubCategory()
        {
            // Nothing happens if there is no subcategory definition or no stored value for it.
            if (ViewModel.SafetySubCategoryPropertyDefinition == null)
            {
                return;
            }
            
            var propertyValue = ViewModel.GetPropertyValue(ViewModel.SafetySubCategoryPropertyDefinition, false);
            if (propertyValue == null)
            {
                return;
            }
            
            // The selection, stored value and display text are all cleared, and the entry shows an
            // empty string.
            propertyValue.ListSelectionValues = null;
            propertyValue.StoredValue = null;
            propertyValue.DisplayValue = null;

            SafetySubCategoryEntry.UpdateDisplayValue("");
        }

        private void PropertyEntry_DateChanged(RegistrationItemFormEntry entry, DateTime? date, ViewPropertyDefinition vpd)
        {
            ViewModel.SetPropertyValue(date, vpd);
            // The display text is taken back from the view model, so its formatting decides what
            // the entry shows.
            entry.UpdateDisplayValue(ViewModel.GetPropertyDisplayValue(vpd));
        }

        private void PropertyEntry_InfoClicked(ViewPropertyDefinition vpd)
        {
            // Only definitions with help text or a document respond. The first description file,
            // if any, is shown with the description.
            if (!TaskUtilities.HasHelpTextOrDocument(vpd))
            {
                return;
            }
            
            FieldUtilities.ShowHelpTextAndDocumentPage(this, vpd.DescriptionFiles?.FirstOrDefault(), vpd.Description);
        }

        private static string GetFormEntryUID(ViewPropertyDefinition pd)
        {
            // The UID is the definition ID as a string, for example ID 42 gives "42".
            return pd.ID.ToString();
        }

        private FormEntry GetBimPropertyEntry(ViewPropertyDefinition propertyDefinition)
        {
            // A value taken from the current location wins and is written into the view model.
            // When the location lacks it, the stored text value is shown instead.
            var bimPropertyValue = GetBimPropertyValue(ViewModel.Location, propertyDefinition);
            var listValue = ViewModel.GetPropertyTextValue(propertyDefinition);
            if (bimPropertyValue == null)
            {
                bimPropertyValue = listValue;
            }
            else
            {
                ViewModel.SetPropertyValue(bimPropertyValue, propertyDefinition);
            }

            return new BIMPropertyTaskEntry
            {
                Label = propertyDefinition.Name,
                Value = bimPropertyValue,
                CellAccessory = AccessoryType.None,
                Orientation = NavigateFormEntry.CellOrientation.Vertical,
                PropertyDefinition = propertyDefinition,
            };
        }

        public static string GetBimPropertyValue(BimSelection location, ViewPropertyDefinition propertyDefinition)
        {
            // Returns null for a null location, null ElementProperties or no matching key. With
            // duplicate keys, the first match is used.
            return location?.ElementProperties?.FirstOrDefault(p => p.Key == propertyDefinition.ValueDefinition)?.Value;
        }

        private async void ViewModel_SendHandler(object sender, EventArgs e)
        {
            // Mode defaults to Task. For a locked inspection point with a plan set, it comes from
            // that plan item's type, falling back to Task when the item or type does not map.
            var registrationMode = RegistrationMode.Task;
            if (ViewModel.IsInspectionPointLocked && ViewModel.IsInspectionPlanSet)
            {
                var planType = ControlPlanUtilities.ControlPlanTypeToRegistrationMode(
                    ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromItem(ViewModel.NewTask.InspectionPlanItemID).Item1?.PlanType);
                registrationMode = planType ?? RegistrationMode.Task;
            }
            var results = new RegistrationSentResult
            {
                Mode = registrationMode,
                Prefix = ViewModel.Prefix,
                Selection = ViewModel.Location,
                Type = RegistrationType.Task,
                IsDraft = ViewModel.IsDraft
            };
            // The callback runs before the page pops itself.
            RegistrationSentCallback?.Invoke(results);
            await Navigation.PopModalAsyncFixed(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance while the task still has no type, reopening the type
            // picker.
            if (!ViewModel.HasType)
            {
                ToolbarTitleClicked();
            }
        }
        
        protected override bool OnBackButtonPressed()
        {
            // Back is always consumed, so CancelHandler alone decides whether the page closes.
            CancelHandler();
            return true;
        }

        public override void DisposePage()
        {
            // Removes only the view model subscriptions. Child page subscriptions are released in
            // their own Popped or completion handlers.
            ViewModel.TaskSent -= ViewModel_SendHandler;
            ViewModel.DataChanged -= ViewModel_DataChanged;
        }
    }
}
