/*
 * Backs the page that edits one checklist item at a time and steps through the checklist's visible
 * body items with next and previous commands. The current item is held in DisplayItem, and nearly
 * every property reads through it. SetupItem rebuilds the title, header, signature, attachments
 * and tasks, then raises ItemChanged; it runs from the constructor and again after each navigation
 * step. The value setters write into the shared PostChecklistItem and set IsChanged only when the
 * value really differs. SaveRecoveryData then persists the whole checklist, but only while the
 * current item is marked changed.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Field.Caching;
using Field.Controls.Form;
using Field.Models;
using System.Windows.Input;
using Field.Service;
using Common.Models;
using System.Collections.ObjectModel;
using Field.Utilities;
using System.Linq;
using Common.Extensions;
using Common.Utilities;
using Common.Controls;
using Field.Views;

namespace Field.ViewModels
{
    public class ChecklistItemViewModel : Common.ViewModels.ViewModelBase
    {
        /// <summary>
        /// Swapped by NextItem and PreviousItem; every item-derived property reads through it, so
        /// SetupItem must run after each swap.
        /// </summary>
        ChecklistDisplayItem DisplayItem;
        /// <summary>
        /// Decides editability per template item; it feeds IsReadOnly and the filtering inside
        /// GetVisibleBodyItems.
        /// </summary>
        readonly Func<APP_ChecklistTemplateItem, bool> CanEditItem;

        public BimSelection ScreenCaptureLocation;
        public BimSelection ChecklistLocation;
        public bool IsNewChecklist;

        public event EventHandler ItemChanged;
        string _ItemTitle;
        FormattedString _ItemHeader;
        ObservableCollection<DocumentFile> _DocumentAttachments;
        string _HelpText;
        string _DescriptionFileName;
        bool _PreviousEnabled;
        bool _NextEnabled;
        SignatureData _SignatureData;

        public ICommand ShowNextCommand { get; private set; }
        public ICommand ShowPreviousCommand { get; private set; }

        PostChecklist Checklist { get; }
        APP_ChecklistTemplate Template { get; }
        public PostChecklistItem ChecklistItem => DisplayItem?.ChecklistItem;
        public APP_ChecklistTemplateItem TemplateItem => DisplayItem?.TemplateItem;
        string TemplateItemKey => DisplayItem?.TemplateItem?.Key;
        string DynamicInstanceID => DisplayItem?.ChecklistItem?.DynamicInstanceID;

        List<ViewChecklistTask> ChecklistTasks { get; }
        /// <summary>
        /// Rebuilt on every access from the full task list, filtered to the current template key
        /// and dynamic instance.
        /// </summary>
        List<ViewChecklistTask> ChecklistItemTasks => ChecklistTasks?.GetChecklistItemTasks(TemplateItemKey, DynamicInstanceID).ToList();

        /// <summary>
        /// Holds the attachments of every item in the checklist, not just this one; members filter
        /// it by TemplateItemKey and DynamicInstanceID.
        /// </summary>
        public List<ChecklistPhoto> ChecklistPhotos { get; set; }

        public int ChecklistID => Checklist.ID;
        public string ChecklistGuid => Checklist.Guid;
        public int TemplateID => Template.ID;
        public bool IsHoldPointsChecklist => Template.IsHoldPointsChecklist;
        public bool IsReadOnly => !CanEditItem(TemplateItem);

        public bool ShowHelpText => !string.IsNullOrEmpty(TemplateItem.Description);
        public bool ShowDescriptionFile => DescriptionFile != null;
        public bool ShowImageRequiredAsterisk => !IsReadOnly && TemplateItem.ImageIsRequired && (!IsDynamicItem || ChecklistUtilities.AllowDynamicItemAttachments);
        /// <summary>
        /// Recomputed on each access, so navigation and button state always use the list as it
        /// stands for the current checklist values and edit rights.
        /// </summary>
        public List<ChecklistDisplayItem> BodyTemplateItems => Template.GetVisibleBodyItems(Checklist, CanEditItem)
            // We don't want to show very many of the types on the item page.
            .Where(x =>
                    x.TemplateItem.ValueType != TemplateValueTypeEnum.Heading
                    && x.TemplateItem.ValueType != TemplateValueTypeEnum.Subheading
                    && x.TemplateItem.ValueType != TemplateValueTypeEnum.Dynamic
                    && x.TemplateItem.ValueType != TemplateValueTypeEnum.BIMProperty
                    && x.TemplateItem.ValueType != TemplateValueTypeEnum.Calculation)
            .ToList();

        public string ItemTitle
        {
            get => _ItemTitle;
            set
            {
                _ItemTitle = value;
                BreadcrumbUtilities.UpdateBreadcrumb();
                OnPropertyChanged(nameof(ItemTitle));
            }
        }
        public FormattedString ItemHeader
        {
            get => _ItemHeader;
            set
            {
                _ItemHeader = value;
                OnPropertyChanged(nameof(ItemHeader));
            }
        }
        /// <summary>
        /// Setting the same text again leaves IsChanged untouched. ShowComment is re-notified only
        /// when the new comment is blank, because that is when HasExistingComment can turn false.
        /// </summary>
        public string Comment
        {
            get => ChecklistItem.Comment;
            set
            {
                if (!value.IsEqual(ChecklistItem.Comment))
                {
                    ChecklistItem.IsChanged = true;
                }

                ChecklistItem.Comment = value;

                if(string.IsNullOrWhiteSpace(ChecklistItem.Comment))
                {
                    OnPropertyChanged(nameof(ShowComment));
                }

                OnPropertyChanged(nameof(Comment));
            }
        }
        /// <summary>
        /// Write-only: it updates the stored string and change flag, but it neither raises a
        /// notification nor saves recovery data.
        /// </summary>
        public string Value
        {
            set
            {
                if (!value.IsEqual(ChecklistItem.Value))
                {
                    ChecklistItem.IsChanged = true;
                }

                ChecklistItem.Value = value;
            }
        }

        /// <summary>
        /// Ignored unless the item is a Float item. The invariant culture keeps the stored text
        /// locale-independent: 1.5 is stored as "1.5" even on a device that uses a comma decimal
        /// separator.
        /// </summary>
        public double? FloatValue
        {
            set
            {
                if (TemplateItem.ValueType != TemplateValueTypeEnum.Float) return;

                var newValue = value != null ? ((double)value).ToString(System.Globalization.CultureInfo.InvariantCulture) : null;

                if (newValue != ChecklistItem.Value)
                {
                    ChecklistItem.IsChanged = true;
                }

                ChecklistItem.Value = newValue;
                SaveRecoveryData();
            }
        }

        /// <summary>
        /// Formats through double with the invariant culture, so an input of 5 is stored as "5";
        /// input is ignored for non-Integer items.
        /// </summary>
        public int? IntegerValue
        {
            set
            {
                if (TemplateItem.ValueType != TemplateValueTypeEnum.Integer) return;

                var newValue = value != null ? ((double)value).ToString(System.Globalization.CultureInfo.InvariantCulture) : null;

                if (newValue != ChecklistItem.Value)
                {
                    ChecklistItem.IsChanged = true;
                }

                ChecklistItem.Value = newValue;
                SaveRecoveryData();
            }
        }

        /// <summary>
        /// UpdateListSelectionValues reports whether the selection differed; recovery data is saved
        /// either way, though the save writes only if the item is already marked changed.
        /// </summary>
        public List<string> ListSelectionValues
        {
            get => ChecklistItem.ListSelectionValues;
            set
            {
                if (ChecklistItem.UpdateListSelectionValues(value))
                {
                    ChecklistItem.IsChanged = true;
                }

                SaveRecoveryData();
            }
        }

        /// <summary>
        /// Date items go through UpdateDateValue, while DateTime and Weather items share
        /// UpdateDateTimeValue. Any other type, or a missing template item, changes nothing, but
        /// still reaches SaveRecoveryData.
        /// </summary>
        public DateTime? DateValue
        {
            set
            {
                var valueUpdated = false;

                switch (TemplateItem?.ValueType)
                {
                    case TemplateValueTypeEnum.Date:
                        valueUpdated = ChecklistItem.UpdateDateValue(value);
                        break;
                    case TemplateValueTypeEnum.DateTime:
                    case TemplateValueTypeEnum.Weather:
                        valueUpdated = ChecklistItem.UpdateDateTimeValue(value);
                        break;
                }

                if (valueUpdated)
                {
                    ChecklistItem.IsChanged = true;
                }

                SaveRecoveryData();
            }
        }

        public RedGreenCounterValue RedGreenCounterValue
        {
            // A missing SafetyCountValue reads as a zero/zero counter rather than null.
            get => new RedGreenCounterValue(ChecklistItem.SafetyCountValue?.Red ?? 0, ChecklistItem.SafetyCountValue?.Green ?? 0);

            set
            {
                if (ChecklistItem.UpdateCounterValue(value))
                {
                    ChecklistItem.IsChanged = true;
                }

                SaveRecoveryData();
            }
        }

        public ObservableCollection<DocumentFile> DocumentAttachments
        {
            // A null backing field yields a fresh empty collection that is not stored, so
            // additions made to that returned instance are lost.
            get => _DocumentAttachments ?? new ObservableCollection<DocumentFile>();
            set
            {
                // The flag is only raised when a previous list exists; SetupItem clears it first,
                // so its assignment never marks the item changed.
                if (_DocumentAttachments != null && HavePhotosChanged(_DocumentAttachments, value))
                {
                    ChecklistItem.IsChanged = true;
                }

                // Deletions are found by comparing this item's attachments in the shared list
                // against the Guids of the incoming collection.
                var existingPhotos = ChecklistPhotos.GetDocumentAttachments(TemplateItemKey, DynamicInstanceID).Select(x => x.DocumentFile);
                var newItems = value.Select(x => x.Guid).ToList();
                var deletedItems = existingPhotos.Where(x => !newItems.Contains(x.Guid)).Select(x => x.Guid).ToList();
                //Mark the remote files that were deleted as such
                ChecklistPhotos.Where(x => x.DocumentFile.IsRemoteFile && deletedItems.Contains(x.DocumentFile.Guid))
                               .ForEach(x => MarkRemoteItemAsDeleted(x.DocumentFile));

                //Remove all the photos currently tied to an item before adding the new ones
                ChecklistPhotos.RemoveAll(x => x.Key == TemplateItemKey
                    && (string.IsNullOrWhiteSpace(DynamicInstanceID) || x.DynamicInstanceID == DynamicInstanceID)
                    && !x.DocumentFile.IsDeletedChecklistAttachment());
                //Add all new ones
                ChecklistPhotos.AddRange(value.Select(x => new ChecklistPhoto(x, TemplateItemKey, DynamicInstanceID)));

                _DocumentAttachments = value;

                OnPropertyChanged(nameof(DocumentAttachments));
                OnPropertyChanged(nameof(ShowPhotos));
                // Passing true asks the recovery store to include photo data, since the attachment
                // set may have changed.
                SaveRecoveryData(true);
            }
        }

        public ObservableCollection<TaskAttachmentData> TaskAttachments
        {
            get => _TaskAttachments;
            set
            {
                _TaskAttachments = value;

                OnPropertyChanged(nameof(TaskAttachments));
            }
        }

        ObservableCollection<TaskAttachmentData> _TaskAttachments = new ObservableCollection<TaskAttachmentData>();
        public string HelpText
        {
            get => _HelpText;
            set
            {
                _HelpText = value;
                OnPropertyChanged(nameof(HelpText));
            }
        }
        public string DescriptionFileName
        {
            get => _DescriptionFileName;
            set
            {
                _DescriptionFileName = value;
                OnPropertyChanged(nameof(DescriptionFileName));
            }
        }
        public bool ShowItemHeader => ItemHeader != null;
        public bool ShowTasks
        {
            get
            {
                if (IsDynamicItem)
                {
                    // Dynamic items show tasks when the setting allows them, or when tasks already
                    // exist for that instance.
                    return ChecklistUtilities.AllowDynamicItemTasks || ChecklistItemTasks.HasAnyChecklistTasks(TemplateItemKey, DynamicInstanceID);
                }

                // Hold-point checklists and signature items never show tasks here, and test plans
                // show them only when at least one is attached.
                return !IsHoldPointsChecklist && !IsSignature && (!IsTestPlan || ChecklistItemTasks.Any());
            }
        }
        public bool ShowPhotos
        {
            get
            {
                // Both photo and document attachments count, so a read-only item still shows the
                // section when either kind exists.
                var hasAttachmentsOrPhotos = ChecklistPhotos.HasAnyChecklistPhotos(TemplateItemKey, DynamicInstanceID) ||
                    ChecklistPhotos.HasAnyAttachedDocuments(TemplateItemKey, DynamicInstanceID);

                if (IsHoldPointsChecklist)
                {
                    return !IsSignature && (!IsReadOnly || hasAttachmentsOrPhotos);
                }

                if (IsDynamicItem)
                {
                    return ChecklistUtilities.AllowDynamicItemAttachments || hasAttachmentsOrPhotos;
                }

                return !IsSignature;
            }
        }
        public bool ShowComment
        {
            get
            {
                // On hold-point checklists, text items never get a comment box; elsewhere they get
                // one only when a comment already exists.
                var isText = TemplateItem?.ValueType == TemplateValueTypeEnum.Text;
                if (IsHoldPointsChecklist)
                {
                    return !IsSignature && !isText && (!IsReadOnly || HasExistingComment);
                }

                if (IsDynamicItem)
                {
                    return ChecklistUtilities.AllowDynamicItemComment || HasExistingComment;
                }

                return !IsSignature && (!isText || HasExistingComment);
            }
        }
        /// <summary>
        /// A null first element in the returned tuple makes this false.
        /// </summary>
        public bool IsTestPlan => ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromChecklist(Template.TypeID).Item1?.PlanType ==
            ControlPlanTypeEnum.TestPlan;
        public bool PreviousEnabled
        {
            get => _PreviousEnabled;
            set
            {
                _PreviousEnabled = value;
                OnPropertyChanged(nameof(PreviousEnabled));
            }
        }
        public bool NextEnabled
        {
            get => _NextEnabled;
            set
            {
                _NextEnabled = value;
                OnPropertyChanged(nameof(NextEnabled));
            }
        }
        public bool ShowSignature => IsSignature;
        public bool ShowChecklistItemEntry => !IsSignature;

        public SignatureData SignatureData
        {
            get => _SignatureData;
            set
            {
                _SignatureData = value;
                OnPropertyChanged(nameof(SignatureData));
            }
        }

        public RemoteDescriptionFile DescriptionFile => TemplateItem?.DescriptionFiles?.FirstOrDefault();

        bool IsSignature => TemplateItem?.ValueType == TemplateValueTypeEnum.Signature;
        public bool IsDynamicItem => !string.IsNullOrWhiteSpace(ChecklistItem?.DynamicInstanceID);
        bool HasExistingComment => !string.IsNullOrWhiteSpace(ChecklistItem?.Comment);

        /// <summary>
        /// The lists passed in are kept by reference, not copied, so tasks and photos added or
        /// removed here change the caller's lists.
        /// </summary>
        public ChecklistItemViewModel(ChecklistDisplayItem checklistDisplayItem, PostChecklist checklist, APP_ChecklistTemplate template, List<ViewChecklistTask> tasks, List<ChecklistPhoto> documentAttachments, BimSelection screenCaptureLocation, bool isNewChecklist, bool isInOutbox, BimSelection checklistLocation, Func<APP_ChecklistTemplateItem, bool> canEditItem)
        {
            DisplayItem = checklistDisplayItem;
            Checklist = checklist;
            Template = template;
            ChecklistTasks = tasks;
            ChecklistPhotos = documentAttachments;
            ScreenCaptureLocation = screenCaptureLocation;
            IsNewChecklist = isNewChecklist;
            ChecklistLocation = checklistLocation;
            CanEditItem = canEditItem;

            ShowNextCommand = new ClickCommand(NextItem);
            ShowPreviousCommand = new ClickCommand(PreviousItem);
            SetupItem();
        }

        public void SetupItem()
        {
            // UpdateTasks runs before the visibility notifications below, so ShowTasks is re-read
            // against the new item's task list.
            PageTitle = "";
            UpdateTasks();

            // The ItemTitle setter also refreshes the breadcrumb.
            ItemTitle = TemplateItem.Name;
            ItemHeader = Template.GetVisibleBodyItems(Checklist, CanEditItem).GetItemHeader(DisplayItem, Template);
            // Re-assigning the stored comment raises the Comment and ShowComment notifications for
            // the new item.
            Comment = ChecklistItem?.Comment;

            HelpText = System.Net.WebUtility.HtmlDecode(TemplateItem.Description);
            DescriptionFileName = DescriptionFile?.FileName;

            OnPropertyChanged(nameof(ShowHelpText));
            OnPropertyChanged(nameof(ShowDescriptionFile));
            OnPropertyChanged(nameof(ShowTasks));
            OnPropertyChanged(nameof(ShowPhotos));
            OnPropertyChanged(nameof(ShowComment));
            OnPropertyChanged(nameof(ShowSignature));
            OnPropertyChanged(nameof(ShowItemHeader));
            OnPropertyChanged(nameof(ShowImageRequiredAsterisk));

            // The signer's name is kept in the comment field, and the signature image location in
            // Value, for signature items only.
            SignatureData = new SignatureData
            {
                Name = Comment,
                RemoteFile = IsSignature ? Common.Utilities.Utilities.HTTPSify(ChecklistItem.Value) : null
            };

            // Clearing the backing field first stops the reload below from counting as a change.
            _DocumentAttachments = null;
            DocumentAttachments = new ObservableCollection<DocumentFile>(ChecklistPhotos.GetDocumentAttachments(TemplateItemKey, DynamicInstanceID).Select(x => x.DocumentFile));

            // Navigation buttons depend on the new item's position, so they are refreshed after
            // the item is fully set up.
            UpdatePreviousNextButtons();
            ItemChanged?.Invoke(this, EventArgs.Empty);
        }

        public RegistrationItemData GetChecklistItemData(APP_ChecklistTemplateItem templateItem, PostChecklistItem valueItem)
        {
            var value = ChecklistUtilities.GetDisplayValue(templateItem, valueItem, true);
            // Signature items are presented as the List cell type; every other type maps through
            // ToCellValueType.
            var dataType = templateItem.ValueType == TemplateValueTypeEnum.Signature
                ? RegistrationItemData.ValueType.List
                : templateItem.ValueType.ToCellValueType();

            return new RegistrationItemData
            {
                Type = dataType,
                Value = value,
                DateValue = ChecklistUtilities.GetDateValue(templateItem, valueItem),
                ListOptions = ChecklistUtilities.CanShowSegmentedControl(templateItem) ? ChecklistUtilities.GetSegmentedControlOptions(templateItem) : new List<SegmentedControlOption>(),
                CounterValue = ChecklistUtilities.GetCounterValue(templateItem, valueItem)
            };
        }
        internal void AddTask(ViewChecklistTask task)
        {
            // Adds to the shared task list, then rebuilds TaskAttachments, which re-filters it for
            // the current item.
            ChecklistTasks.Add(task);
            UpdateTasks();
        }
        private void UpdateTasks()
        {
            var tasks = new ObservableCollection<TaskAttachmentData>();

            foreach (var task in ChecklistItemTasks)
            {
                tasks.Add(new TaskAttachmentData
                {
                    TaskID = task.TaskID,
                    IdentificationField = task.IdentificationField,
                    StrokeColor = task.FillColor == 0xFFFFFF ? Color.Gray : Color.FromUint((uint)(task.FillColor | 0xFF000000)),
                    IconColor = IconForStatusID(task.StatusID),
                });
            }

            TaskAttachments = tasks;
        }

        /// <summary>
        /// Status IDs 5 and 6 share one lookup key, and any unlisted ID falls back to "#Ongoing".
        /// The looked-up string has each "0x" replaced with "#" before it becomes the IconColor.
        /// </summary>
        private static string IconForStatusID(int statusID)
        {
            switch (statusID)
            {
                case 5:
                case 6:
                    return L.T("#Approved").Replace("0x", "#");
                case 103:
                    //Closed RFI
                    return L.T("#RejectedClosedRfi").Replace("0x", "#");
                case 104:
                    //Approved RFI
                    return L.T("#approvedRfi").Replace("0x", "#");
                default:
                    return L.T("#Ongoing").Replace("0x", "#");
            }
        }

        /// <summary>
        /// Only the first remote entry with a matching Guid is emptied. Its file bytes become an
        /// empty array instead of being removed, so the deletion stays recorded in the shared list.
        /// </summary>
        public void MarkRemoteItemAsDeleted(DocumentFile documentFile)
        {
            var photo = ChecklistPhotos.FirstOrDefault(x => x.DocumentFile.Guid == documentFile.Guid && x.DocumentFile.IsRemoteFile);
            if (photo != null)
            {
                photo.DocumentFile.FileBytes = new byte[0];
                ChecklistItem.IsChanged = true;
            }
        }

        /// <summary>
        /// Example: with 4 visible items and the current one at index 0, Previous is disabled and
        /// Next enabled; at index 3 the reverse holds. If the item is not in the list, FindIndex
        /// gives -1, so Previous is disabled and Next is enabled whenever the list is non-empty.
        /// </summary>
        public void UpdatePreviousNextButtons()
        {
            var templateItems = BodyTemplateItems;
            var index = FindIndexOfChecklistDisplayItem(templateItems, DisplayItem);

            PreviousEnabled = index > 0;
            NextEnabled = index < templateItems.Count - 1;
        }

        void NextItem()
        {
            // The index is looked up again, because the visible list may have changed since the
            // buttons were last computed.
            if (!NextEnabled) return;

            Analytics.TrackEvent("ChecklistItemPage", "Navigated to next item");

            var templateItems = BodyTemplateItems;
            var index = FindIndexOfChecklistDisplayItem(templateItems, DisplayItem);
            var displayItem = templateItems[index + 1];

            DisplayItem = displayItem;
            SetupItem();
            // Navigation saves recovery data after setup; the write happens only if the newly
            // shown item is already marked changed.
            SaveRecoveryData();
        }

        void PreviousItem()
        {
            if (!PreviousEnabled) return;

            Analytics.TrackEvent("ChecklistItemPage", "Navigated to previous item");

            var templateItems = BodyTemplateItems;
            var index = FindIndexOfChecklistDisplayItem(templateItems, DisplayItem);
            var templateItem = templateItems[index - 1];

            DisplayItem = templateItem;
            SetupItem();
            SaveRecoveryData();
        }

        static int FindIndexOfChecklistDisplayItem(List<ChecklistDisplayItem> items, ChecklistDisplayItem targetDisplayItem)
        {
            // Items match on template key plus dynamic instance, so repeated dynamic instances of
            // one template item are told apart.
            return items.FindIndex(x => x.TemplateItem.Key == targetDisplayItem.TemplateItem.Key && ChecklistUtilities.IsSameDynamicInstance(x.ChecklistItem.DynamicInstanceID, targetDisplayItem.ChecklistItem.DynamicInstanceID));
        }

        public void UpdateSignature(SignaturePage.SaveResult result)
        {
            // The image bytes and path are replaced only when the signature itself changed.
            if (result.SignatureChanged)
            {
                ChecklistItem.Data = ((DocumentFile)result.Data).FileBytes;
                ChecklistItem.Value = result.Data.EditedImagePathTemp;
                ChecklistItem.IsChanged = true;
            }

            // The name is always copied. A name-only change does not set IsChanged here, so the
            // save below writes only if the item was already changed.
            ChecklistItem.Comment = result.Name;
            SaveRecoveryData();
        }

        internal void UpdateSegmentedControlValue(string selectionData)
        {
            var valueChanged = ChecklistItem.Value != selectionData;

            ChecklistItem.Value = selectionData;

            if (valueChanged)
            {
                ChecklistItem.IsChanged = true;
                // The buttons are refreshed after a real change, so they match the visible list as
                // recomputed for the new value.
                UpdatePreviousNextButtons();
            }

            SaveRecoveryData();
        }

        public void UpdateSingleSelectionListValue(string value)
        {
            // Choosing the current selection again clears it. For example, with ["A"] selected,
            // passing "A" builds a null list, which differs from ["A"], so the selection is
            // removed and the item is marked changed.
            var valueChanged = ListSelectionValues?.FirstOrDefault() != value;
            var valueList = string.IsNullOrWhiteSpace(value) || !valueChanged
                ? null
                : new List<string> { value };

            valueChanged = !ListSelectionValues.UnorderedEqual(valueList);
            ListSelectionValues = valueList;

            if (valueChanged)
            {
                ChecklistItem.IsChanged = true;
                UpdatePreviousNextButtons();
            }

            SaveRecoveryData();
        }

        /// <summary>
        /// Equal counts still need the Guid checks. For example, old {a,b} and new {a,c} both count
        /// 2, but b is missing and c is new, so the result is true. Duplicate Guids within one
        /// collection make ToDictionary throw.
        /// </summary>
        static bool HavePhotosChanged(IReadOnlyCollection<DocumentFile> oldPhotos, IReadOnlyCollection<DocumentFile> newPhotos)
        {
            if (oldPhotos.Count != newPhotos.Count)
            {
                return true;
            }

            var newPhotosDict = newPhotos.ToDictionary(x => x.Guid);
            var oldPhotosDict = oldPhotos.ToDictionary(x => x.Guid);

            var deletedPhotos = oldPhotos.Any(x => !newPhotosDict.ContainsKey(x.Guid));
            var newlyAddedPhotos = newPhotos.Any(x => !oldPhotosDict.ContainsKey(x.Guid));
            // Also counts as a change when a remote photo that had no bytes arrives under the same
            // Guid with bytes loaded.
            var photoDataChanged = oldPhotos.Where(x => x.IsRemoteFile && x.FileBytes == null).Any(x => newPhotosDict.TryGetValue(x.Guid, out var tmp) && tmp.FileBytes != null);

            return newlyAddedPhotos || deletedPhotos || photoDataChanged;
        }

        public void SaveRecoveryData(bool savePhotos = false)
        {
            // Unchanged items skip the write entirely, even when savePhotos is true.
            if (ChecklistItem.IsChanged)
            {
                ChecklistDataRecovery.Save(Checklist, ChecklistPhotos, savePhotos);
            }
        }
    }
}
