/*
 * A view model for filling in and saving a checklist through a PDF form. It takes the checklist
 * either from a local cache or server load by ID, or directly from a PostChecklist passed in.
 * LoadFilledPDF downloads the template's PDF and writes each checklist item into the form field
 * whose name matches a template item. Auto-fill values come from the project, the user, the clock
 * or the current location. Save and UpdateAutoFilledItems read the edited text fields back into
 * the items. Save then queues a ChecklistAction in the outbox. Both item lookups,
 * TemplateItemsDict and ChecklistItemsDict, are rebuilt whenever Template or Checklist is
 * assigned, and PDF filling needs both to be set.
 */
using Common.Caching;
using Common.Caching.Synchronization;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Field.ViewModels
{
    public sealed class ComposeChecklistPDFViewModel : ViewModelBase
    {
        public string IdentificationField { get; private set; }

        /// <summary>
        /// True once Update has found a checklist, because Update sets NoData from whether the
        /// cache or load returned one.
        /// </summary>
        public bool IsChanged => !NoData;

        public int? PlannedID { get; set; }

        private int ChecklistID;

        public bool IsPlanned => PlannedID.HasValue;

        /// <summary>
        /// Looks up a pending outbox action by the checklist's Guid, so it needs Checklist to be
        /// set.
        /// </summary>
        public bool InOutbox => Outbox<ChecklistAction>.Instance.ContainsAction(Checklist.Guid);

        /// <summary>
        /// Template items are keyed by Name, which is matched against PDF form field names.
        /// </summary>
        private Dictionary<string, APP_ChecklistTemplateItem> TemplateItemsDict;
        /// <summary>
        /// Checklist items are keyed by their Key, which links them to a template item's Key.
        /// LoadFilledPDF adds the missing ones here and to Checklist.Items together, so the two
        /// stay in step.
        /// </summary>
        private Dictionary<string, PostChecklistItem> ChecklistItemsDict;

        public bool IsNew;
        public bool IsSaving;
        public string TypeName;
        public bool LocationChanged;

        private bool _SaveEnabled = false;
        private Stream _PdfDocumentStream;
        private PostChecklist _Checklist;
        private APP_ChecklistTemplate _Template;
        private BimSelection _Location;
        private bool _ExpandedHeaderIsVisible = false;
        private bool _ShowStatusBar = false;

        public event EventHandler Saved;
        public event EventHandler Ready;

        public bool HasLocation => Location != null;
        public ImageSource StatusImage => (ImageSource)"RegistrationDot.png";
        public string StatusText
        {
            get
            {
                if (!Closed)
                    return L.T("Started (singular)", "Started");
                else
                    return L.T("Completed (singular)", "Completed");
            }
        }

        public string LocationText
        {
            get
            {
                string separator = "";
                // Joins the span texts with no separator, because the ", " separators are already
                // spans. With no Location it yields an empty string.
                return string.Join(separator, Location?.ToLocationTextFormatted(", ")?.Spans?.Select(x => x.Text) ?? new List<string>());
            }
        }

        public FormattedString LocationFormattedText => GetLocationFormattedText();
        public bool ShowLocation => this.Template?.IsLocationActive == true;
        public bool LocationRequired => this.Template?.IsLocationRequired == true;
        public FormattedString HeaderText => GetHeaderText();
        public string PageStatusBarMessage => L.T("The checklist is completed. It has to be re-opened in order to save any changes.");

        public bool IsReadOnly { get; private set; } = true;

        public bool SaveEnabled
        {
            get => this._SaveEnabled;
            set
            {
                this._SaveEnabled = value;
                OnPropertyChanged("SaveEnabled");
            }
        }

        public Stream PdfDocumentStream
        {
            get => this._PdfDocumentStream;
            set
            {
                _PdfDocumentStream = value;
                OnPropertyChanged("PdfDocumentStream");
            }
        }

        public PostChecklist Checklist
        {
            get => this._Checklist;
            private set
            {
                this._Checklist = value;
                // ToDictionary throws on duplicate item keys. IsNew must already be set here,
                // because the status bar shows only for a closed checklist that is not new.
                this.ChecklistItemsDict = this.Checklist.Items.ToDictionary(x => x.Key);
                this.ShowStatusBar = (this.Checklist.Closed == true) && (this.IsNew == false);
                OnPropertyChanged("Closed");
                UpdateHeader();
            }
        }

        public APP_ChecklistTemplate Template
        {
            get => this._Template;
            private set
            {
                this._Template = value;
                // Rebuilt on every assignment; duplicate item names would throw.
                this.TemplateItemsDict = this.Template.Items.ToDictionary(x => x.Name);
                OnPropertyChanged("ShowLocation");
                OnPropertyChanged("LocationRequired");
            }
        }

        public BimSelection Location
        {
            get => this._Location;
            set
            {
                this._Location = value;
                // Also writes the location into the checklist, so Checklist must be set before
                // Location. LocationChanged is set so Save will send the location.
                Checklist.Location = this._Location.ToPostLocation();
                this.LocationChanged = true;
                UpdateHeader();

            }
        }

        public bool Closed
        {
            get => this.Checklist?.Closed ?? false;
            set
            {
                Checklist.Closed = value;
                // Reopening hides the "completed" status bar; closing does not show it again here.
                if ((this.Checklist.Closed != true) && (this.ShowStatusBar == true))
                    this.ShowStatusBar = false;

                OnPropertyChanged("Closed");
                UpdateHeader();
            }
        }

        public bool ExpandedHeaderIsVisible
        {
            get => this._ExpandedHeaderIsVisible;
            set
            {
                _ExpandedHeaderIsVisible = value;
                OnPropertyChanged("ExpandedHeaderIsVisible");
            }
        }

        public bool ShowStatusBar
        {
            get => this._ShowStatusBar;
            set
            {
                this._ShowStatusBar = value;
                OnPropertyChanged("ShowStatusBar");
            }
        }
        
        /// <summary>
        /// Opens an existing checklist by ID. Update is async void, so the constructor returns
        /// before the checklist and PDF are loaded, and Ready is not raised by this code.
        /// </summary>
        public ComposeChecklistPDFViewModel(int checklistID, string title, bool isReadOnly)
        {
            this.ChecklistID = checklistID;
            this.IsReadOnly = isReadOnly;
            this.SetupCommands();
            // Runs before Update(true) reads the checklist cache.
            ChecklistUtilities.DeleteIfOutdated(checklistID);
            this.PageTitle = title;
            Update(true);
        }


        /// <summary>
        /// Opens a checklist the caller already has, such as a new one with ID 0. IsNew is set
        /// before Checklist, because the Checklist setter reads it to decide the status bar.
        /// </summary>
        public ComposeChecklistPDFViewModel(PostChecklist checklist, int typeID, bool isReadOnly, BimSelection selection, int? plannedID =null)
        {
            this.ChecklistID = checklist.ID;
            this.IsReadOnly = isReadOnly;
            this.IsNew = (checklist.ID == 0);
            this.PlannedID = plannedID;
            this.SetupCommands();
            this.Checklist = checklist;
            this.Template = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(typeID);
            // A location already stored in the checklist wins over the passed selection. The
            // Location setter flags LocationChanged, which is then reset, so loading does not
            // count as a user change.
            if (this.Checklist.Location != null)
            {
                this.Location = BimSelection.From(this.Checklist.Location);
            }
            else if (selection != null)
            {
                this.Location = selection;
            }

            this.LocationChanged = false;
            this.TypeName = this.Template?.Name;
            this.UpdateTitle();
            // When a selection is passed, location-type auto-fill fields take their values from
            // the current Location instead of keeping their old text.
            this.LoadPDF(selection != null);
        }


        /// <summary>
        /// Marks the view as having no data first, then tries the cache only when getFromCache is
        /// set. It downloads only if nothing was found and the internet is available. A thrown load
        /// error is shown through UpdateNoData and leaves checklist null.
        /// </summary>
        public async void Update(bool getFromCache)
        {
            var cache = ProjectCache.Instance.GetChecklistCache();
            ViewChecklist checklist = null;
            bool fail = false;
            string errorMessage = null;
            this.NoData = true;
            this.UpdateNoData(false, true);
            this.UpdateButtons();

            if (getFromCache)
                checklist = cache.GetChecklist(this.ChecklistID);

            if (checklist == null && DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                try
                {
                    checklist = await cache.LoadChecklistAsync(ChecklistID);
                }
                catch (Exception ex)
                {
                    fail = true;
                    errorMessage = ex.Message;
                }
            }

            this.NoData = checklist == null;
            this.UpdateNoData(fail, false, L.T("No data"), "", true, errorMessage);

            if (checklist != null)
                Setup(checklist);
        }

        /// <summary>
        /// Converts the loaded ViewChecklist into an editable PostChecklist. Template is assigned
        /// before Checklist so the header properties see the template's location settings.
        /// </summary>
        private void Setup(ViewChecklist checklist)
        {
            this.IsNew = (checklist.ID == 0);
            this.Template = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(checklist.TypeID);
            this.Checklist = new PostChecklist()
            {
                ID = checklist.ID,
                Closed = checklist.Closed,
                Guid = checklist.Guid,
                TemplateID = checklist.TemplateID,
                CommitLogID = checklist.CommitLogID,
                Items = checklist.ValueItems.Select(ChecklistUtilities.ToPost).ToList(),
                Location = checklist.Location.ToPostLocation()
            };

            // The Location setter is used only when a location exists, since it calls
            // ToPostLocation on the value. LocationChanged is reset afterwards so that a reload
            // does not count as a change.
            if (checklist.Location != null)
            {
                this.Location = BimSelection.From(checklist.Location);
            }

            this.LocationChanged = false;
            this.TypeName = this.Template.Name;
            this.IdentificationField = checklist.IdentificationField;
            this.UpdateTitle();
            this.LoadPDF();
        }

        /// <summary>
        /// Errors from downloading or filling the PDF are turned into the no-data view with the
        /// exception message, and the buttons are refreshed, so SaveEnabled stays false without a
        /// stream.
        /// </summary>
        private async void LoadPDF(bool newLocation = false)
        {
            try
            {
                await this.LoadFilledPDF(false, newLocation);
            }
            catch (Exception ex)
            {
                this.NoData = true;
                this.UpdateNoData(false, false, null, ex.Message, true, ex.Message);
                this.UpdateButtons();
            }
        }

        /// <summary>
        /// Fills every PDF form field whose name matches a template item. Auto-fill runs in a fixed
        /// order for each field: creation values only for a new checklist, then edit values, then
        /// completion values only when updateOnCompletedItems is set. Fields that are auto-filled
        /// are flattened so the user cannot edit them.
        /// </summary>
        private async Task LoadFilledPDF(bool updateOnCompletedItems = false, bool locationChanged = false)
        {
            MemoryStream stream;

            CacheEntry entry = await DataCache.Instance.GetOrDownload(this.Template.ChecklistPdfTemplateUrl);

            using (var pdfDocument = new PdfLoadedDocument((Stream)entry.Stream))
            {
                foreach (PdfField formField in pdfDocument.Form.Fields)
                {
                    string formFieldName = formField.Name;
                    if (this.TemplateItemsDict.TryGetValue(formFieldName, out APP_ChecklistTemplateItem templateItem))
                    {
                        // A template item with no checklist item yet gets an empty one, added to
                        // both the lookup and Checklist.Items so it is saved later.
                        if (this.ChecklistItemsDict.TryGetValue(templateItem.Key, out PostChecklistItem checklistItem) == false)
                        {
                            checklistItem = templateItem.CreateEmptyPostChecklistItem(IsNew);
                            this.ChecklistItemsDict.Add(checklistItem.Key, checklistItem);
                            this.Checklist.Items.Add(checklistItem);
                        }
                        if (this.IsNew == true)
                        {
                            this.AutoFillOnCreationItems(templateItem, checklistItem, locationChanged);
                        }

                        this.AutoFillOnEditItems(templateItem, checklistItem, locationChanged);

                        if (updateOnCompletedItems == true)
                            this.AutoFillOnCompletedItems(templateItem, checklistItem);
                        string displayValue = ChecklistUtilities.GetDisplayValue(templateItem, checklistItem, true);
                        // Any auto-fill data type other than None marks the field to be flattened.
                        // Date types are reformatted for display before being written.
                        bool isFlatten = (templateItem.AutoFillPdfFieldDataType != APP_AutoFillPDFDataTypeEnum.None);
                        if (isFlatten)
                        {
                            displayValue = AdjustAutoFilledValue(displayValue, templateItem.AutoFillPdfFieldDataType);
                        }
                        SetFormFieldValue(formField, displayValue, isFlatten);
                    }
                }
                // The filled document is saved to a new MemoryStream. That stream is handed to the
                // UI thread before the buttons update, because UpdateButtons needs
                // PdfDocumentStream to be set.
                stream = new MemoryStream();
                pdfDocument.Save(stream);
                pdfDocument.Close(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.PdfDocumentStream = stream;
                    this.UpdateButtons();
                });
            }
        }

        private void SetupCommands()
        {
            // Refresh skips the cache and reloads from the server if online.
            RefreshCommand = new ClickCommand(() => this.Update(false));
        }

        private void UpdateTitle()
        {
            // A checklist's identification field is used as the title when it has one, otherwise
            // the template type name.
            PageTitle = this.IdentificationField ?? this.TypeName;
        }

        private void UpdateButtons()
        {
            // SaveEnabled is computed on the main thread and needs a checklist, a template, a
            // rendered PDF and a view that is not busy.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.SaveEnabled = this.Checklist != null
                                   && this.Template != null
                                   && this.PdfDocumentStream != null
                                   && IsBusy == false;

            });
        }

        /// <summary>
        /// All saving work runs on a background task, so Saved is raised off the UI thread. Items
        /// are read from the edited PDF before AddToOutbox, so the queued action carries the user's
        /// edits.
        /// </summary>
        public async void Save(Stream savedStream)
        {
            this.IsSaving = true;
            this.SaveEnabled = false;
            await Task.Run(() =>
            {
                Analytics.TrackEvent("Registration", "Send", "ChecklistPdf");
                Checklist.TemplateID = this.Template.ID;
                // The location is sent only for a new checklist or after the location was changed.
                // Example: an existing checklist opened and saved without moving it gets
                // IgnoreLocation = true.
                this.Checklist.IgnoreLocation = IsNew != true && LocationChanged != true;
                this.UpdateChecklistItemsFromPDF(savedStream);
                this.AddToOutbox();
                if (Checklist.ID > 0)
                {
                    // Only checklists that already exist on the server (ID > 0) have a cache entry
                    // to remove.
                    ProjectCache.Instance.GetChecklistCache().Delete(Checklist.ID);
                }
                ProjectCache.Instance.Settings.UpdateChecklistRegistrationSettings(this.Template.TypeID);

                this.Saved?.Invoke(this, EventArgs.Empty);
            });
        }

        private void AddToOutbox()
        {
            var action = new ChecklistAction(Checklist, Template.TypeID, PlannedID, ProjectCache.Instance.ProjectID)
            {
                Detail = Checklist.GetChecklistDetail(Template.TypeID),
                IdentificationField = this.IdentificationField ?? this.Template.Prefix
            };
            // Any earlier action with the same object Guid is removed first, so the outbox holds
            // at most one pending action for this checklist.
            Outbox<ChecklistAction>.Instance.DeleteAction(action.ObjectGuid);
            Outbox<ChecklistAction>.Instance.AddAction(action);
            Outbox<ChecklistAction>.Instance.Fire();
        }

        /// <summary>
        /// Copies edited values from the PDF into existing checklist items only. Fields with no
        /// template item or no checklist item are skipped, and no new items are created here.
        /// </summary>
        private void UpdateChecklistItemsFromPDF(Stream pdfStream)
        {
            using (var pdfDocument = new PdfLoadedDocument(pdfStream))
            {
                foreach (PdfField formField in pdfDocument.Form.Fields)
                {
                    string formFieldName = formField.Name;
                    if (this.TemplateItemsDict.TryGetValue(formFieldName, out APP_ChecklistTemplateItem templateItem)
                        && this.ChecklistItemsDict.TryGetValue(templateItem.Key, out PostChecklistItem checklistItem))
                    {
                        string formFieldValue = ComposeChecklistPDFViewModel.GetFormFieldValue(formField);
                        SetChecklistItemValue(templateItem, checklistItem, formFieldValue);
                    }
                }
                pdfDocument.Close(true);
            }
        }

        /// <summary>
        /// Reads the current edits first so that re-rendering does not lose them, then renders the
        /// PDF again with fresh auto-fill values. Example: calling it with updateOnCompletedItems
        /// after closing fills completion fields, and after reopening clears them.
        /// </summary>
        public async Task UpdateAutoFilledItems(Stream pdfStream, bool updateOnCompletedItems = false, bool locationChanged = false)
        {
            await Task.Run(async () =>
            {
                this.UpdateChecklistItemsFromPDF(pdfStream);
                await this.LoadFilledPDF(updateOnCompletedItems, locationChanged);
            });
        }

        private void AutoFillOnCreationItems(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem, bool locationChanged = false)
        {
            if (templateItem.AutoFillPdfFieldMode != APP_AutoFillPDFFieldModeEnum.OnCreate)
                return;
            AutoFillItem(templateItem, checklistItem, locationChanged);
        }

        private void AutoFillOnEditItems(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem, bool locationChanged = false)
        {
            if (templateItem.AutoFillPdfFieldMode != APP_AutoFillPDFFieldModeEnum.OnEdit)
                return;
            AutoFillItem(templateItem, checklistItem, locationChanged);
        }

        private void AutoFillOnCompletedItems(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
        {
            if (templateItem.AutoFillPdfFieldMode != APP_AutoFillPDFFieldModeEnum.OnCompletion)
                return;
            // On a checklist that is not closed, completion fields are cleared, including
            // DateTimeValue, instead of being filled.
            if (this.Closed == true)
            {
                AutoFillItem(templateItem, checklistItem, false);
            }
            else
            {
                checklistItem.Value = null;
                checklistItem.DateTimeValue = null;
            }
        }

        /// <summary>
        /// Sets the item's Value from the field's data type. Location types keep the current
        /// display value unless updateLocationItems is set. Example: a BuildingName field with
        /// updateLocationItems false keeps its existing text. Any data type not listed leaves
        /// autofillValue null, which clears the item's value.
        /// </summary>
        private void AutoFillItem(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem, bool updateLocationItems = false)
        {
            string displayValue = ChecklistUtilities.GetDisplayValue(templateItem, checklistItem, true);
            string autofillValue = null;
            switch (templateItem.AutoFillPdfFieldDataType)
            {
                case APP_AutoFillPDFDataTypeEnum.ProjectName:
                    autofillValue = ProjectCache.Instance?.ProjectConfiguration?.Project?.Name;
                    break;
                case APP_AutoFillPDFDataTypeEnum.ProjectNumber:
                    autofillValue = ProjectCache.Instance?.ProjectConfiguration?.Project?.ProjectNumber;
                    break;
                case APP_AutoFillPDFDataTypeEnum.BuildingName:
                    autofillValue = updateLocationItems ? this.Location?.Building?.Name : displayValue;
                    break;
                case APP_AutoFillPDFDataTypeEnum.RoomName:
                    autofillValue = updateLocationItems ? this.Location?.Room?.DisplayName : displayValue;
                    break;
                case APP_AutoFillPDFDataTypeEnum.Level:
                    autofillValue = updateLocationItems ? this.Location?.Level?.Name : displayValue;
                    break;
                case APP_AutoFillPDFDataTypeEnum.Drawing:
                    autofillValue = updateLocationItems ? this.Location?.Drawing?.Name : displayValue;
                    break;
                case APP_AutoFillPDFDataTypeEnum.LastModifiedByUser:
                case APP_AutoFillPDFDataTypeEnum.CreatedByUser:
                case APP_AutoFillPDFDataTypeEnum.CompletedByUser:
                    autofillValue = UserData.DisplayedName;
                    break;
                case APP_AutoFillPDFDataTypeEnum.LastModifiedByCompany:
                case APP_AutoFillPDFDataTypeEnum.CreatedByCompany:
                case APP_AutoFillPDFDataTypeEnum.CompletedByCompany:
                    autofillValue = UserData.Company;
                    break;
                // All date kinds get the current UTC time in the Calbedex string format;
                // AdjustAutoFilledValue turns it into display form.
                case APP_AutoFillPDFDataTypeEnum.LastModifiedDate:
                case APP_AutoFillPDFDataTypeEnum.CreatedDate:
                case APP_AutoFillPDFDataTypeEnum.CompletedDate:
                    autofillValue = DateUtilities.ToCalbedexDateTimeString(DateTime.UtcNow);
                    break;
                default:
                    break;
            }
            checklistItem.Value = autofillValue;
        }

        /// <summary>
        /// Only date types are changed. If the stored string does not parse, it is returned as it
        /// was.
        /// </summary>
        private static string AdjustAutoFilledValue(string displayValue, APP_AutoFillPDFDataTypeEnum dataType)
        {
            switch (dataType)
            {
                case APP_AutoFillPDFDataTypeEnum.LastModifiedDate:
                case APP_AutoFillPDFDataTypeEnum.CreatedDate:
                case APP_AutoFillPDFDataTypeEnum.CompletedDate:
                    var dateTime = DateUtilities.ParseCalbedexDateTimeString(displayValue, true);
                    if (null != dateTime)
                    {
                        displayValue = CalbedexUtil.FormatDate(dateTime, true);
                    }
                    break;
                default:
                    break;
            }

            return displayValue;
        }

        /// <summary>
        /// Marks every matched item as changed, but copies the value only for Text items. Other
        /// value types keep their previous value.
        /// </summary>
        private static void SetChecklistItemValue(APP_ChecklistTemplateItem templateItem, PostChecklistItem postChecklistItem, string formFieldValue)
        {
            postChecklistItem.IsChanged = true;
            switch (templateItem.ValueType)
            {
                case TemplateValueTypeEnum.Text:
                    postChecklistItem.Value = formFieldValue;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only text boxes give a value. Combo boxes, list boxes and other field kinds return null.
        /// </summary>
        private static string GetFormFieldValue(PdfField formField)
        {
            string value = null;
            switch (formField)
            {

                case PdfLoadedTextBoxField textBoxField:
                    value = textBoxField.Text;
                    break;
                case PdfLoadedComboBoxField _:
                case PdfLoadedListBoxField _:
                default:
                    {
                        break;
                    }
            }
            return value;
        }

        /// <summary>
        /// Only text boxes are written, with null shown as an empty string. Flatten follows the
        /// auto-fill flag passed in.
        /// </summary>
        private static void SetFormFieldValue(PdfField formField, string displayValue, bool isFlatten)
        {
            switch (formField)
            {
                case PdfLoadedTextBoxField textBoxField:
                    textBoxField.Text = displayValue ?? string.Empty;
                    textBoxField.Flatten = isFlatten;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Raises change notifications for every property derived from Checklist, Closed or
        /// Location, since those have no setters of their own.
        /// </summary>
        private void UpdateHeader()
        {
            OnPropertyChanged("HeaderText");
            OnPropertyChanged("StatusText");
            OnPropertyChanged("StatusImage");
            OnPropertyChanged("HasLocation");
            OnPropertyChanged("LocationText");
            OnPropertyChanged("LocationFormattedText");
        }


        /// <summary>
        /// The location parts are put on separate lines. With no location, it shows a grey
        /// "Required" hint when the template requires one, otherwise a single space.
        /// </summary>
        private FormattedString GetLocationFormattedText()
        {
            var locationSpans = Location?.ToLocationTextFormatted("\n") ?? new FormattedString();
            if (Location == null && LocationRequired)
            {
                locationSpans.Spans.Add(new Span()
                {
                    Text = L.T("Required"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    ForegroundColor = Color.Gray
                });
            }
            else if (Location == null)
                locationSpans.Spans.Add(new Span()
                {
                    Text = " ",
                });

            return locationSpans;
        }

        /// <summary>
        /// A coloured dot shows completed or started. It is followed by the status text and, when a
        /// location is set, " • " and the location text.
        /// </summary>
        private FormattedString GetHeaderText()
        {
            return new FormattedString()
            {
                Spans =
                {
                    new Span()
                    {
                        Text = "● ",
                        FontSize = Device.GetNamedSize(NamedSize.Medium,typeof(Label)),
                        ForegroundColor = this.Closed ?  FieldUtilities.CompletedChecklistUIColor : FieldUtilities.StartedChecklistUIColor
                    },
                    new Span()
                    {
                        Text = this.StatusText + ((Location != null) ? " • " + this.LocationText : string.Empty),
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        ForegroundColor = Color.Gray
                    }
                }
            };
        }
    }
}
