/*
 * Lets the user fill in a checklist as a PDF form in a Syncfusion viewer, while
 * ComposeChecklistPDFViewModel holds the checklist state and does the saving. Each constructor
 * funnels into one that binds the view model, wires its Saved event and sets up the viewer and
 * toolbar. Save and cancel run through SaveHandler and CancelHandler: these validate, show a
 * loading popup, write the viewer's current document to a stream and pass it to the view model.
 * When Saved fires, the page closes the popup and itself, then reports a RegistrationSentResult
 * through RegistrationSentCallback. Status and location changes also write the document out, so
 * the view model can refresh auto-filled fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.Views;
using Common.Views.Popups;
using Field.Caching;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Rg.Plugins.Popup.Pages;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComposeChecklistPDFPage : ExtendedContentPage, IComposePage
    {
        /// <summary>
        /// Shared by every handler on the page and also used as the binding context, so XAML
        /// bindings and code read the same state.
        /// </summary>
        readonly ComposeChecklistPDFViewModel ViewModel;

        /// <summary>
        /// Called once a save finishes, and also passed on to SelectRegistrationTypePage when the
        /// user switches registration type.
        /// </summary>
        public Action<RegistrationSentResult> RegistrationSentCallback { get; set; }

        public ComposeChecklistPDFPage(
            int checklistID,
            string identificationField,
            bool isReadOnly)
            : this(new ComposeChecklistPDFViewModel(checklistID, identificationField, isReadOnly))
        {
        }

        /// <summary>
        /// Always opens the checklist for editing, because read-only is passed as false.
        /// </summary>
        public ComposeChecklistPDFPage(PostChecklist checklist, int typeID, BimSelection selection = null, int? plannedID = null)
            : this(new ComposeChecklistPDFViewModel(checklist, typeID, false, selection, plannedID))
        {
        }

        /// <summary>
        /// The binding context is set before InitializeComponent. SetupUI has to run after it,
        /// because PdfViewerControl only exists once the XAML has loaded.
        /// </summary>
        public ComposeChecklistPDFPage(ComposeChecklistPDFViewModel viewModel)
        {
            ViewModel = viewModel;
            BindingContext = ViewModel;
            ViewModel.LocationChanged = false;
            // ViewModel_Saved removes this subscription itself, so only the first Saved event is
            // handled.
            ViewModel.Saved += ViewModel_Saved;

            InitializeComponent();
            SetupUI();
            PdfViewerControl.DocumentLoaded += PdfViewerControl_DocumentLoaded;

            // The title only becomes tappable for a new checklist that is neither in the outbox
            // nor planned; tapping it lets the user pick another registration type.
            if (ViewModel.IsNew && !ViewModel.InOutbox && !ViewModel.IsPlanned)
                this.SetToolbarTitleCommand(new ClickCommand(ToolbarTitleClicked));
        }

        void ToolbarTitleClicked()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var page = new SelectRegistrationTypePage(ViewModel.Template?.TypeID, RegistrationType.Checklist, ViewModel.Location, RegistrationSentCallback)
                {
                    ParentPage = this,
                    ConfirmBeforeSelection = ViewModel.IsChanged
                };
                Navigation.PushPopupAsyncFixed(page);
            });
        }

        /// <summary>
        /// Always returns true, so the system never closes the page directly. The first press
        /// collapses the expanded header, and the next one starts the cancel flow.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (ViewModel.ExpandedHeaderIsVisible)
            {
                ViewModel.ExpandedHeaderIsVisible = false;
            }
            else
            {
                CancelHandler();
            }
            return true;
        }

        public override void DisposePage()
        {
            // Unloads the viewer's document and then forces a collection, so the PDF memory is
            // freed when the page is disposed.
            PdfViewerControl.Unload();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        public override string ToString()
        {
            return $"{base.ToString()} ID={ViewModel.Checklist?.ID} IdentificationField={ViewModel.IdentificationField} Template={ViewModel.Template?.Name}";
        }

        void SetupUI()
        {
            // A read-only checklist shows the form but blocks input.
            PdfViewerControl.EnableFormFilling = !ViewModel.IsReadOnly;

            PdfViewerControl.Toolbar = new Syncfusion.SfPdfViewer.XForms.Toolbar
            {
                Enabled = false
            };
            // Copy is the only context-menu option left visible; the annotation options are
            // hidden.
            PdfViewerControl.TextSelectionSettings = new TextSelectionSettings
            {
                ShowContextMenu = true,
                TextSelectionColor = CalbedexUtil.CalbedexGreenColor.MultiplyAlpha(0.3),
                TextSelectionHandleColor = CalbedexUtil.CalbedexDarkGreenColor,
                MenuOptions =
                {
                   Copy        = { IsVisible = true },
                   Highlight   = { IsVisible = false },
                   Strikethrough = { IsVisible = false },
                   Underline   = { IsVisible = false },
               }
            };

            SetupToolbarItems();
        }

        void SetupToolbarItems()
        {
            var items = new List<ExtendedToolbarItem>();
            // Only iOS gets a close button; on other platforms closing goes through
            // OnBackButtonPressed.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var cancelButton = ToolbarExtensions.CreateCloseButton(new ClickCommand(CancelHandler));
                items.Add(cancelButton);
            }

            if (!ViewModel.IsReadOnly)
            {
                var saveButton = new ExtendedToolbarItem
                {
                    Text = L.T("Save"),
                    Priority = 1,
                    Order = ToolbarItemOrder.Primary,
                    Command = new ClickCommand(SaveHandler)
                };
                // The button's enabled state follows the view model's SaveEnabled.
                saveButton.SetBinding(ExtendedToolbarItem.IsEnabledProperty, nameof(ViewModel.SaveEnabled));
                items.Add(saveButton);
            }

            SetToolbarItems(items);
        }

        async void SaveHandler()
        {
            // Stops a second save from starting while one is running.
            if (ViewModel.IsSaving)
                return;

            if (!await ValidateForm())
                return;

            // The popup stays open after this method returns; ViewModel_Saved closes it.
            await ShowLoadingPopup(L.T("Saving..."));

            // Writes out the document with whatever the user has filled in so far.
            Stream pdfDocumentStream = PdfViewerControl.SaveDocument();
            ViewModel.Save(pdfDocumentStream);
        }

        public async Task<bool> ValidateForm()
        {
            // A completed checklist cannot be saved as it is. This branch always returns false, so
            // the calling save stops. If the user picks "Reopen and save", Closed is cleared and a
            // fresh SaveHandler runs validation again.
            if (ViewModel.ShowStatusBar)
            {
                if (await DisplayAlert(null, L.T("It is not allowed to save changes to a completed checklist. In order to save the changes, reopen and then save."), L.T("Reopen and save"), L.T("Cancel")))
                {
                    ViewModel.Closed = false;
                    SaveHandler();
                }
                return false;
            }
            else
            {
                var template = ViewModel.Template;
                var location = ViewModel.Location;
                // Only linked templates need a location, and it must be an IfcSpace or
                // IfcRoomGroup. A null template skips the check.
                if (template?.IsLinked() ?? false)
                {
                    if (location is null
                        || (location.LocationType != LocationType.IfcSpace
                            && location.LocationType != LocationType.IfcRoomGroup))
                    {
                        await DisplayAlert(L.T("Location is required"), L.T("Please select a location on a drawing or in 3D."), L.T("OK"));
                        return false;
                    }
                }
                return true;
            }
        }

        async void CancelHandler()
        {
            if (ViewModel.IsSaving)
                return;

            // With no unsaved changes the page closes without asking.
            if (!ViewModel.IsChanged)
            {
                await Navigation.PopModalAsyncFixed();
                return;
            }

            var action = await this.DisplayActionSheetFixed(L.T("Do you want to save the changes?"), L.T("Cancel"), L.T("Discard changes"), L.T("Save changes"));
            // Choosing Cancel or dismissing the sheet matches neither branch, so the page stays
            // open.
            if (action == L.T("Discard changes"))
            {
                await Navigation.PopModalAsyncFixed();
            }
            else if (action == L.T("Save changes"))
            {
                SaveHandler();
            }
        }

        void ViewModel_Saved(object sender, EventArgs e)
        {
            // Runs on the main thread because navigation has to happen there. It closes the
            // loading popup first and then the modal page itself, and only then invokes the
            // callback.
            Device.BeginInvokeOnMainThread(async () =>
            {
                ViewModel.Saved -= ViewModel_Saved;

                await Navigation.PopPopupAsyncFixed();
                await Navigation.PopModalAsyncFixed();
                var result = new RegistrationSentResult
                {
                    Mode = RegistrationMode.Form,
                    Type = RegistrationType.Checklist,
                    Selection = ViewModel.Location,
                    TypeID = ViewModel.Template.TypeID,
                };
                RegistrationSentCallback?.Invoke(result);
            });
        }

        void PdfViewerControl_DocumentLoaded(object sender, EventArgs args) { }

        async Task ShowLoadingPopup(string text = null)
        {
            // If no text is given the popup shows "Updating..."; the method then waits 200 ms
            // before the caller goes on with the work the popup covers.
            await Navigation.PushPopupAsyncFixed(new LoadingPopup(text ?? L.T("Updating") + "..."));
            await Task.Delay(200);
        }

        void Header_OnClicked(object sender, EventArgs e)
        {
            ViewModel.ExpandedHeaderIsVisible = true;
        }

        void ExpandedHeader_OnBackgroundClicked(object sender, EventArgs e)
        {
            ViewModel.ExpandedHeaderIsVisible = false;
        }

        void Status_OnClicked(object sender, EventArgs e)
        {
            // Toggles completion, then refreshes any fields that fill in on completion.
            ViewModel.Closed = !ViewModel.Closed;
            UpdateAutoFilledItemsOnStatusChanged();
        }

        async void Location_OnClicked(object sender, EventArgs e)
        {
            // A planned checklist, or a location already tied to a drawing asset, cannot be moved.
            // The alert is not awaited, since the method returns straight away.
            if (ViewModel.PlannedID.HasValue || ViewModel.Location?.Asset2DID.HasValue == true)
            {
                DisplayAlert(L.T("Location cannot be changed"), L.T("The location of this planned checklist has already been specified."), L.T("OK"));
                return;
            }

            // The drawing page gets a clone of the current location, or a default built from the
            // project settings, so it works on its own copy. In read-only mode it only shows the
            // location.
            var page = new DrawingPage(ViewModel.Location?.Clone() ?? BimSelection.From(ProjectCache.Instance.Settings), ViewModel.IsReadOnly ? Mode.ViewLocation : Mode.SelectLocation, !ViewModel.IsReadOnly, true);
            page.LocationSelected += DrawingPage_OnLocationSelected;
            page.Popped += DrawingPage_OnPopped;
            await Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// Removes both handlers when the drawing page closes, so it holds no references back to
        /// this page.
        /// </summary>
        private void DrawingPage_OnPopped(object sender, EventArgs e)
        {
            DrawingPage page = (DrawingPage)sender;
            page.LocationSelected -= DrawingPage_OnLocationSelected;
            page.Popped -= DrawingPage_OnPopped;
        }

        /// <summary>
        /// Stores the selection first, closes the drawing page, and then refreshes the fields that
        /// fill in on edit.
        /// </summary>
        private async void DrawingPage_OnLocationSelected(object sender, BimSelection selection)
        {
            ViewModel.Location = selection;
            await Navigation.PopAsyncFixed();

            UpdateAutoFilledItemsOnLocationChanged();
        }

        void UpdateAutoFilledItemsOnStatusChanged()
        {
            // Skips the refresh when no template item fills in on completion. For example, if
            // every item uses OnEdit, toggling the status changes no fields.
            if (ViewModel.Template.Items.All(x => x.AutoFillPdfFieldMode != APP_AutoFillPDFFieldModeEnum.OnCompletion))
                return;

            UpdateAutoFilledItems(statusChanged: true, locationChanged: false);
        }

        void UpdateAutoFilledItemsOnLocationChanged()
        {
            if (ViewModel.Template.Items.All(x => x.AutoFillPdfFieldMode != APP_AutoFillPDFFieldModeEnum.OnEdit))
                return;

            UpdateAutoFilledItems(statusChanged: false, locationChanged: true);
        }

        /// <summary>
        /// Writes out the current document so the view model can fill in fields from the new status
        /// or location, then closes the loading popup.
        /// </summary>
        async void UpdateAutoFilledItems(bool statusChanged, bool locationChanged)
        {
            await ShowLoadingPopup();

            Stream pdfDocumentStream = PdfViewerControl.SaveDocument();
            await ViewModel.UpdateAutoFilledItems(pdfDocumentStream, statusChanged, locationChanged);

            await Navigation.PopPopupAsyncFixed();
        }
    }
}
