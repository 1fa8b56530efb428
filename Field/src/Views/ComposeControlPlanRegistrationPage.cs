/*
 * A page for composing a control plan registration. Each constructor builds a view model from a
 * different source (a reflected checklist ID and name, an existing registration, or a recovery
 * container), then calls Setup. Setup ties the Save button to the view model's SaveEnabled and
 * rebuilds the form whenever the view model's items change. Tapping to choose inspection points or
 * a location writes the choice back into the view model, marks it changed and refreshes the form.
 * Accepting saves and reports the result through RegistrationSentCallback. Cancelling asks about
 * unsaved changes and clears the control plan recovery data.
 */
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Common.Views.Popups;
using Field.Caching;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Field.Views
{
    public class ComposeControlPlanRegistrationPage : TablePage, IComposePage
    {
        /// <summary>
        /// Every constructor sets this, and every handler on the page reads or writes registration
        /// state only through it.
        /// </summary>
        private ComposeControlPlanRegistrationViewModel ViewModel;

        /// <summary>
        /// When true, ChangeLocation opens the drawing page in ViewLocation mode and passes false
        /// as its third argument.
        /// </summary>
        public bool ReadOnlyLocation { get; set; } = false;
        /// <summary>
        /// Invoked after a successful save in AcceptHandler. It is also handed to the
        /// type-selection popup opened from the toolbar title.
        /// </summary>
        public Action<RegistrationSentResult> RegistrationSentCallback { get; set; }

        /// <summary>
        /// Never treated as recovered, so the title can become clickable if the view model is new,
        /// not in the outbox and not planned.
        /// </summary>
        public ComposeControlPlanRegistrationPage(int reflectedChecklistID, string registrationName)
        {
            this.ViewModel = new ComposeControlPlanRegistrationViewModel(reflectedChecklistID, registrationName);
            this.SetViewModel(ViewModel);
            Setup(false);
        }

        /// <summary>
        /// The recovered flag goes both to the view model and to Setup. A true value keeps the
        /// toolbar title from switching the registration type.
        /// </summary>
        public ComposeControlPlanRegistrationPage(APP_PostControlPlanRegistration controlPlanRegistration, bool recovered = false, int? plannedID = null, BimSelection selection = null)
        {
            this.ViewModel = new ComposeControlPlanRegistrationViewModel(controlPlanRegistration, recovered, null, selection, plannedID);
            this.SetViewModel(ViewModel);
            Setup(recovered);
        }

        /// <summary>
        /// Passes the container's existing photos to the view model. This path always counts as
        /// recovered.
        /// </summary>
        public ComposeControlPlanRegistrationPage(ControlPlanRecoveryDataContainer controlPlanContainer)
        {
            this.ViewModel = new ComposeControlPlanRegistrationViewModel(controlPlanContainer.PostControlPlan, true, controlPlanContainer.ExistingPhotos);
            this.SetViewModel(ViewModel);
            Setup(true);    // Indicate that this ViewModel has been recovered
        }

        /// <summary>
        /// Runs after SetViewModel in every constructor, so the Save button's IsEnabled binding and
        /// the ItemsChanged subscription target the view model that was just built.
        /// </summary>
        private void Setup(bool recovered)
        {
            AddOKCancelButtons(L.T("Save"));
            AcceptButton.SetBinding(ToolbarItem.IsEnabledProperty, nameof(ViewModel.SaveEnabled));
            ViewModel.ItemsChanged += ViewModel_ItemsChanged;

            // Switching the registration type is only offered for a fresh, unsent, unrecovered and
            // unplanned registration. In every other case the title stays inert.
            if (ViewModel.IsNew && !ViewModel.InOutbox && !recovered && !ViewModel.IsPlanned)
            {
                this.SetToolbarTitleCommand(new ClickCommand(ToolbarTitleClicked));
            }
        }

        private void ToolbarTitleClicked()
        {
            // The popup is built and pushed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The popup starts from the first selected item ID, or the default value if none
                // is selected. Because ConfirmBeforeSelection follows IsChanged, unsaved edits
                // lead to a confirmation before another type is chosen.
                SelectRegistrationTypePage selectTypePopup = new SelectRegistrationTypePage(
                    ViewModel.SelectedItemIDs.FirstOrDefault(),
                    RegistrationType.ControlPlanRegistration,
                    ViewModel.Location, 
                    this.RegistrationSentCallback,
                    false)
                {
                    ParentPage = this,
                    ConfirmBeforeSelection = this.ViewModel.IsChanged
                };
                Navigation.PushPopupAsyncFixed(selectTypePopup);
            });
        }

        /// <summary>
        /// Any change to the view model's items rebuilds every form section.
        /// </summary>
        private void ViewModel_ItemsChanged(object sender, EventArgs e)
        {
            SetListItems();
        }


        // ***********************************************************************
        // **********************    Page Content Methods    *********************
        // ***********************************************************************

        protected override List<FormSection> GetListItems()
        {
            // No sections are built until the view model reports GotData.
            if (!ViewModel.GotData)
            {
                return null;
            }

            // Sections are added in this order: inspection points, then location, then photos with
            // the comment.
            List<FormSection> contentItems = new List<FormSection>();

            // -----------------------------------
            // ----------    Outcomes    ---------
            contentItems.Add(new FormSection
            {
                Title = L.T("Inspection points"),
                Children = GetInspectionPointItems()
            });

            // -------------------------------------------
            // ----------    Location Section   ----------
            contentItems.Add(new FormSection
            {
                Children = new List<FormEntry>
                {
                    new NavigateMultiLineFormEntry(ViewModel, nameof(ViewModel.LocationTextFormatted))
                    {
                        // Shows LocationTextFormatted. Tapping it goes through ChangeLocation,
                        // which may refuse the change for planned registrations.
                        Label = L.T("Location"),
                        Clicked = (Action)(() => ChangeLocation())
                    }
                }
            });

            // ---------------------------------------------------------------------------
            // ----------    Text Entry and Photo Section and Annotate Button  ----------
            contentItems.Add(new FormSection
            {
                Children = new List<FormEntry>
                {
                    new PhotoFormEntry(
                        this, 
                        ViewModel, 
                        nameof(ViewModel.Photos), 
                        new ActionSheetItem[]
                        {
                            new ActionSheetItem(L.T( "Annotate drawing"), Device.RuntimePlatform=="Android"?"DrawingSelected.png":"Drawing.png"
                                                ,false),
                        })
                    {
                        // The extra "Annotate drawing" action-sheet choice, whose icon differs on
                        // Android, leads to a drawing screenshot instead of a photo.
                        AdditionalChoiceClicked=PhotoFormEntry_FromDrawingClicked,
                        ItemDeleted = deletedDocument =>
                        {
                            // Deleted attachments are reported to the view model so it can track
                            // the removal.
                            ViewModel.OnDocumentAttachmentDeleted(deletedDocument);
                        }
                    },
                    new TextMultiLineFormEntry(ViewModel, nameof(ViewModel.Comment), "")
                    {
                        Label = L.T("Comment"),
                        MinimumLines = 2,
                        TextCompleted = this.OnTextCompleted                    
                    }
                }
            });

            return contentItems;
        }


        // ***********************************************************************
        // **********************    Photos/Drawings Methods    ******************
        // ***********************************************************************

        private void PhotoFormEntry_FromDrawingClicked(PhotoFormEntry photoFormEntry, ActionSheetItem item, Action<List<DocumentFile>> edit, Action<List<DocumentFile>> finish)
        {
            // The screenshot starts at the last ScreenCaptureLocation. The callback hands the
            // captured files to the entry's edit delegate and stores the new location, so the next
            // annotation opens where this one ended.
            RegistrationUtilities.TakeDrawingScreenshot(this, ViewModel.ScreenCaptureLocation, (documentFiles, location) => 
            {
                edit(documentFiles);
                ViewModel.ScreenCaptureLocation = location;
            });
        }


        // ***********************************************************************
        // **********************    Entry Completion Methods    *****************
        // ***********************************************************************

        public void SetIsChanged()
        {
            // Lets other code mark the registration as edited. CanCancel then asks before
            // discarding.
            this.ViewModel.IsChanged = true;
        }

        private void OnTextCompleted(TextMultiLineFormEntry entry)
        {
            // Recovery data is written only when something has changed, each time text entry
            // completes.
            if (this.ViewModel.IsChanged)
            {
                this.ViewModel.SaveRecoveryData();
            }
        }


        // ***********************************************************************
        // **********************    Inspection Points           *****************
        // ***********************************************************************

        private List<FormEntry> GetInspectionPointItems()
        {
            // Builds one row per selected item, labelled as number and subject joined by a space.
            // The disclosure button opens that item's detail popup by ID.
            List<FormEntry> formEntries = ViewModel.SelectedItems.Select(item => (FormEntry)new NavigateFormEntry()
            {
                Label = CalbedexUtil.Join(" ", item.ItemNumber, item.Subject),
                CellAccessory = AccessoryType.DisclosureButton,
                DetailClicked = () => Navigation.PushPopupAsyncFixed(new Popups.ControlPlanItemDetails(item.ID))
            }).ToList();

            // The "Add or remove" button always comes last, after the selected items.
            formEntries.Add(new ButtonFormEntry()
            {
                Value = L.T("Add or remove"),
                TextColor = CalbedexUtil.CalbedexGreenColor,
                Clicked = () => this.EditInspectionPoints(),
                HorizontalTextAlignment = TextAlignment.Start
            });

            return formEntries;
        }
        /// <summary>
        /// This is async void, so callers cannot await it. The popup's result arrives later through
        /// InspectionPoints_ItemsSelected.
        /// </summary>
        public async void EditInspectionPoints()
        {
            // Add all non-checklist ending points to List<ListItem> and list of selected.
            APP_ControlPlanType plantype = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanType(ViewModel.ControlPlanID, ViewModel.TypeName);

            List<ViewModelSearchable<ListItem>.ItemGroup> groups = new List<ViewModelSearchable<ListItem>.ItemGroup>();

            foreach (APP_ControlPlanGroup planGroup in plantype.Groups)
            {
                // Each plan group becomes one selectable group. It holds only items with no
                // attached checklist type, each pre-checked when SelectedItems contains it.
                ViewModelSearchable<ListItem>.ItemGroup group = new ViewModelSearchable<ListItem>.ItemGroup(
                    planGroup.Items.Where(item => !item.AttachedChecklistTypeID.HasValue).Select(item => new ListItem()
                    {
                        Name = item.GetSubjectWithNumber(),
                        Data = item,
                        Checked = ViewModel.SelectedItems.Contains(item)
                    }))
                {
                    Name = planGroup.Name
                };
                groups.Add(group);
            }

            SelectItemPopupPage selectItemPopup = new SelectItemPopupPage(
                L.T("Select"),
                groups,
                new SelectItemPopupPage.Configuration() { ShowAcceptButton = true, ShowCancelButton = true }
            );

            // The handler for the confirmed selection also closes this popup.
            selectItemPopup.ItemsSelected += this.InspectionPoints_ItemsSelected;
            await Navigation.PushPopupAsyncFixed(selectItemPopup);
        }

        private void InspectionPoints_ItemsSelected(object sender, List<ListItem> items)
        {
            // Replaces the whole selection with the Data of the returned items. A null list sets
            // SelectedItems to null, and items whose Data is not an APP_ControlPlanItem become
            // null entries.
            ViewModel.SelectedItems = items?.Select(item => item.Data as APP_ControlPlanItem).ToList();
            // Marks the registration changed, rebuilds the form so the new rows appear, then
            // closes the selection popup.
            ViewModel.IsChanged = true;
            SetListItems();
            Navigation.PopPopupAsyncFixed();
        }


        // ***********************************************************************
        // **********************    Select Location             *****************
        // ***********************************************************************

        private async void ChangeLocation()
        {
            // A planned registration, or a location already tied to an Asset2DID, keeps its
            // location. The alert is shown without waiting for it to close.
            if (ViewModel.PlannedID != null || ViewModel.Location?.Asset2DID != null)
            {
                _ = DisplayAlert(L.T("Location cannot be changed"), L.T("The location of this planned registration has already been specified."), L.T("OK"));
            }
            else
            {
                // The drawing page opens on LocationClone. ViewModel.Location is only replaced
                // when DrawingPage_OnLocationSelected runs.
                DrawingPage drawingPage = new DrawingPage(ViewModel.LocationClone, ReadOnlyLocation ? Mode.ViewLocation : Mode.SelectLocation, !ReadOnlyLocation, true);
                drawingPage.LocationSelected += DrawingPage_OnLocationSelected;
                // The Popped handler removes both subscriptions once the drawing page closes.
                drawingPage.Popped += DrawingPage_OnPopped;
                await Navigation.PushAsyncFixed(drawingPage);
            }
        }

        private void DrawingPage_OnPopped(object sender, EventArgs e)
        {
            DrawingPage drawingPage = (DrawingPage)sender;
            drawingPage.LocationSelected -= DrawingPage_OnLocationSelected;
            drawingPage.Popped -= DrawingPage_OnPopped;
        }

        private void DrawingPage_OnLocationSelected(object sender, BimSelection selection)
        {
            // Closes the drawing page, then stores the selection, flags the location as changed
            // and to be saved, and marks the registration changed.
            Navigation.PopAsyncFixed();
            this.ViewModel.IsChanged = true;
            this.ViewModel.Location = selection;
            this.ViewModel.LocationChanged = true;
            this.ViewModel.LocationAction = PostActionEnum.Save;
        }

        protected override async void AcceptHandler()
        {
            // If Save returns false, nothing is reported and the page stays open.
            if (await ViewModel.Save())
            {
                // Notify calling page
                RegistrationSentResult result = new RegistrationSentResult
                {
                    Mode = ControlPlanUtilities.ControlPlanTypeToRegistrationMode(ViewModel.PlanType).Value,
                    Type = RegistrationType.ControlPlanRegistration,
                    PlanType = ViewModel.PlanType,
                    ControlPlanRegistrationItemIDs = ViewModel.SelectedItemIDs,
                    ControlPlanID = ViewModel.ControlPlanID,
                    Selection = ViewModel.Location,
                };
                // The caller is notified before the modal page is removed.
                RegistrationSentCallback?.Invoke(result);

                await Navigation.PopModalAsyncFixed();
            }
        }

        protected override async Task<bool> CanCancel()
        {
            // With no changes, the code skips the prompt, clears the recovery data and allows
            // closing.
            if (ViewModel.IsChanged)
            {
                string discardChanges = L.T("Discard changes");
                string saveChanges = L.T("Save changes");

                // The chosen label is compared with the localized strings captured above. Choosing
                // Cancel, or any other answer, returns false and keeps the page open.
                string action = await DisplayActionSheetFixed(L.T("Do you want to save the changes?"), L.T("Cancel"), discardChanges, saveChanges);

                if (action == discardChanges)
                {
                    // Discarding drops the recovery data and lets the page close without saving.
                    ControlPlanDataRecovery.Clear();
                    return true;
                }
                else if (action == saveChanges)
                {
                    // Recovery data is cleared before saving. The page closes only if Save
                    // succeeds.
                    ControlPlanDataRecovery.Clear();
                    return await ViewModel.Save();
                }
                else
                {
                    return false;
                }
            }

            ControlPlanDataRecovery.Clear();
            return true;
        }
    }
}
