/*
 * Extension helpers that turn a checklist template and a posted checklist into the rows a form
 * shows, and that read and update the posted answers. GetVisibleBodyItems walks the body template
 * items and calls GetValueItem for each one. GetValueItem finds the matching answer or creates an
 * empty one and appends it, so building the display changes checklist.Items. Dynamic items expand
 * their direct children once per live instance. Other items recurse through
 * GetVisibleConditionalItems, where a conditional branch is followed only when
 * IsConditionalFulfilled matches the parent's answer. The remaining helpers flatten template
 * trees, filter attachments and tasks by key and dynamic instance, and write typed answer values
 * while returning whether the value changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Extensions;
using Common.Models;
using Xamarin.Forms;
using Field.Controls.Form;
using Common.Converters;
using Common.Utilities;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using Field.Models;
using Field.Utilities.ExtensionMethods;

namespace Field.Utilities
{
    public static class ChecklistExtensions
    {
        /// <summary>
        /// A template counts as PDF-type when its PDF template URL is non-blank; a whitespace-only
        /// URL counts as absent.
        /// </summary>
        public static bool IsChecklistPDFType(this APP_ChecklistTemplate template) => !string.IsNullOrWhiteSpace(template.ChecklistPdfTemplateUrl);

        /// <summary>
        /// Builds display rows in template order from top-level Body items only. canEditItem is
        /// called for each item and child to decide whether a newly created answer gets default
        /// values (see GetValueItem). Any answer missing from checklist.Items is created and
        /// appended as a side effect.
        /// </summary>
        public static List<ChecklistDisplayItem> GetVisibleBodyItems(this APP_ChecklistTemplate template, PostChecklist checklist, Func<APP_ChecklistTemplateItem, bool> canEditItem)
        {
            var displayItems = new List<ChecklistDisplayItem>();

            foreach (var templateItem in template.Items.Where(x => x.Type == TemplateItemTypeEnum.Body))
            {
                // The item's own row always comes first. For a dynamic item it is followed by one
                // group of child rows per instance; for any other item it is followed by its
                // visible descendants.
                var checklistItem = GetValueItem(templateItem, checklist, canEditItem(templateItem));
                displayItems.Add(new ChecklistDisplayItem(templateItem, checklistItem));
                if (templateItem.ValueType == TemplateValueTypeEnum.Dynamic)
                {
                    // Instances are the non-deleted entries carrying this item's key and an
                    // instance ID, sorted by DynamicInstanceID.
                    var dynamicChecklistInstances = GetDynamicInstanceChecklistItems(checklist, templateItem.Key);
                    foreach (var instanceChecklistItem in dynamicChecklistInstances)
                    {
                        // Instance numbers count from 1 in sorted order, so the second instance in
                        // the list is named with number 2.
                        var instanceName = ChecklistUtilities.GetDynamicInstanceName(templateItem.Name, dynamicChecklistInstances.IndexOf(instanceChecklistItem) + 1);
                        foreach (var childTemplateItem in templateItem.Children)
                        {
                            // Each child's answer is looked up with the instance ID, so one child
                            // key holds a separate answer per instance. Only direct children are
                            // expanded here, with no conditional filtering and no deeper levels.
                            var childChecklistItem = GetValueItem(childTemplateItem, checklist, canEditItem(childTemplateItem), instanceChecklistItem.DynamicInstanceID);
                            displayItems.Add(new ChecklistDisplayItem(childTemplateItem, childChecklistItem) { DynamicInstanceName = instanceName });
                        }
                    }
                }
                else
                {
                    displayItems.AddRange(GetVisibleConditionalItems(templateItem, checklist, canEditItem));
                }
            }

            return displayItems;
        }

        /// <summary>
        /// Recursively collects the visible rows under templateItem; a null item gives an empty
        /// list. A conditional child never gets a row of its own and acts only as a gate: if the
        /// parent's answer meets its condition, its children are visited, otherwise the whole
        /// branch is skipped. A non-conditional child gets a row and is then descended into, so
        /// nested conditions are checked against that child's answer.
        /// </summary>
        private static List<ChecklistDisplayItem> GetVisibleConditionalItems(this APP_ChecklistTemplateItem templateItem, PostChecklist checklist, Func<APP_ChecklistTemplateItem, bool> canEditItem)
        {
            var displayItems = new List<ChecklistDisplayItem>();

            foreach (var childItem in templateItem?.Children ?? new List<APP_ChecklistTemplateItem>())
            {
                if (childItem.ValueType == TemplateValueTypeEnum.Conditional)
                {
                    // The parent's answer is fetched for each conditional child and may be created
                    // here if it does not exist yet.
                    var templateParentChecklistItem = GetValueItem(templateItem, checklist, canEditItem(templateItem));
                    if (!IsConditionalFulfilled(templateItem, childItem, templateParentChecklistItem))
                    {
                        continue;
                    }
                }
                else
                {
                    var checklistItem = GetValueItem(childItem, checklist, canEditItem(childItem));
                    displayItems.Add(new ChecklistDisplayItem(childItem, checklistItem));
                }

                // Reached for a shown child or a met condition; a failed condition skips this with
                // the continue above.
                displayItems.AddRange(GetVisibleConditionalItems(childItem, checklist, canEditItem));
            }

            return displayItems;
        }

        /// <summary>
        /// Gathers the parent's answer values according to the parent's value type. Returns true
        /// when any of those values equals the child's ConditionValue or one of its
        /// ConditionValues. Parents of other value types leave the list empty, so the result is
        /// false. Example: a multi-select parent answered ["A","C"] and a child with ConditionValue
        /// "B" and ConditionValues ["C"] is fulfilled through "C". The comparison is exact string
        /// equality.
        /// </summary>
        private static bool IsConditionalFulfilled(APP_ChecklistTemplateItem templateItem, APP_ChecklistTemplateItem child, PostChecklistItem valueItem)
        {
            var values = new List<string>();

            switch (templateItem?.ValueType)
            {
                case TemplateValueTypeEnum.RGY:
                    if (!string.IsNullOrWhiteSpace(valueItem.Value))
                    {
                        values.Add(valueItem.Value);
                    }
                    break;
                case TemplateValueTypeEnum.List:
                    // For a single-choice list, only the first selection counts.
                    if (valueItem.ListSelectionValues?.FirstOrDefault() != null)
                    {
                        values.Add(valueItem.ListSelectionValues.First());
                    }
                    break;
                case TemplateValueTypeEnum.MultiSelectList:
                    if (valueItem.ListSelectionValues?.Any() == true)
                    {
                        values.AddRange(valueItem.ListSelectionValues);
                    }
                    break;
            }

            // The single ConditionValue is always included and is combined with the
            // ConditionValues list.
            var childConditionValues = new List<string> { child.ConditionValue };
            if (child.ConditionValues?.Any() == true)
            {
                childConditionValues.AddRange(child.ConditionValues);
            }

            return values.Any() && childConditionValues.Any(x => values.Any(y => y == x));
        }

        /// <summary>
        /// Returns the existing answer for the key and instance when there is one. Otherwise it
        /// creates an empty answer and appends it, so later calls for the same item get that same
        /// object back.
        /// </summary>
        public static PostChecklistItem GetValueItem(this APP_ChecklistTemplateItem templateItem, PostChecklist checklist, bool canEditItem, string dynamicInstanceID = null)
        {
            // Signature items share keys with normal items, so they are excluded to keep a
            // signature from being read as the answer (except for a signature item's own answer).
            var checklistItem = checklist.Items.FirstOrDefault(x => x.Key == templateItem.Key
                                                                 && x.DynamicInstanceID.IsSameDynamicInstance(dynamicInstanceID)
                                                                 && (x.DataType != (int)ChecklistItemDataTypeEnum.Signature || templateItem.ValueType == TemplateValueTypeEnum.Signature));
            if (checklistItem == null)
            {
                // An ID of 0 marks a checklist that has not been saved. Hold-point items get
                // defaults only when the user may edit them; other items get defaults only on a
                // new checklist. Example: in a saved checklist with ID 42, a missing
                // non-hold-point item is created empty and no default is set.
                var isNewChecklistSubmission = checklist.ID == 0;
                var shouldSetDefaultValue = templateItem.HoldPointID.HasValue ? canEditItem : isNewChecklistSubmission;
                checklistItem = templateItem.CreateEmptyPostChecklistItem(shouldSetDefaultValue, dynamicInstanceID);
                checklist.Items.Add(checklistItem);
            }
            return checklistItem;
        }

        /// <summary>
        /// The data type comes from the item's type and value type and is stored both as an int and
        /// as the enum. Value starts as an empty string before any default is applied.
        /// </summary>
        public static PostChecklistItem CreateEmptyPostChecklistItem(this APP_ChecklistTemplateItem templateItem, bool setDefaultValue, string dynamicInstanceID = null)
        {
            var dataType = ChecklistUtilities.ToDataType(templateItem.Type, templateItem.ValueType);
            var newChecklistItem = new PostChecklistItem
            {
                ID = 0,
                DataType = (int)dataType,
                Key = templateItem.Key,
                Value = "",
                DynamicInstanceID = dynamicInstanceID,
                DataTypeEnum = dataType,
            };
            if (setDefaultValue)
            {
                ChecklistUtilities.SetDefaultValue(templateItem, newChecklistItem);
            }
            return newChecklistItem;
        }

        /// <summary>
        /// Keeps only top-level items of itemType (all items when it is null) and then flattens
        /// them. A null template or a null Items list gives an empty result.
        /// </summary>
        public static IEnumerable<APP_ChecklistTemplateItem> GetItemsRecursively(this APP_ChecklistTemplate template, TemplateItemTypeEnum? itemType = null)
            => GetChildrenRecursively(template?.Items?.Where(x => !itemType.HasValue || (x.Type == itemType.Value)).ToList() ?? new List<APP_ChecklistTemplateItem>());

        public static IEnumerable<APP_ChecklistTemplateItem> Flatten(this List<APP_ChecklistTemplateItem> templateItems) => GetChildrenRecursively(templateItems);

        /// <summary>
        /// Flattens depth-first, with each item placed before its descendants. Conditional items
        /// are left out but their children are still included. Dynamic items are included but their
        /// children are not. Example: [A(Conditional){B}, D(Dynamic){E}] gives [B, D].
        /// </summary>
        public static IEnumerable<APP_ChecklistTemplateItem> GetChildrenRecursively(List<APP_ChecklistTemplateItem> templateItems)
        {
            var items = new List<APP_ChecklistTemplateItem>();
            foreach (var templateItem in templateItems ?? new List<APP_ChecklistTemplateItem>())
            {
                if (templateItem.ValueType != TemplateValueTypeEnum.Conditional)
                {
                    items.Add(templateItem);
                }

                if (templateItem.ValueType != TemplateValueTypeEnum.Dynamic)
                {
                    items.AddRange(GetChildrenRecursively(templateItem.Children));
                }
            }
            return items;
        }

        /// <summary>
        /// The position of an entry in this sorted list sets its instance number in
        /// GetVisibleBodyItems.
        /// </summary>
        public static List<PostChecklistItem> GetDynamicInstanceChecklistItems(this PostChecklist checklist, string dynamicTemplateItemKey) =>
            checklist.Items.Where(x => x.Key == dynamicTemplateItemKey && !string.IsNullOrEmpty(x.DynamicInstanceID) && !x.IsDeletedDynamicInstance)
                           .OrderBy(x => x.DynamicInstanceID).ToList();

        /// <summary>
        /// Returns null rather than an empty sequence when the template is null.
        /// </summary>
        public static IEnumerable<APP_ChecklistTemplateItem> GetHeaderItems(this APP_ChecklistTemplate template) => template?.Items.Where(x => x.Type == TemplateItemTypeEnum.Header);

        /// <summary>
        /// Splits the items in one pass and keeps their order. Any item that is not a Header,
        /// whatever its type, goes into the body list.
        /// </summary>
        public static (List<APP_ChecklistTemplateItem> HeaderItems, List<APP_ChecklistTemplateItem> BodyItems) GetItems(this APP_ChecklistTemplate template)
        {
            var headerItems = new List<APP_ChecklistTemplateItem>();
            var bodyItems = new List<APP_ChecklistTemplateItem>();
            foreach (var item in template.Items)
            {
                if (item.Type == TemplateItemTypeEnum.Header)
                {
                    headerItems.Add(item);
                }
                else
                {
                    bodyItems.Add(item);
                }
            }

            return (headerItems, bodyItems);
        }

        /// <summary>
        /// Matches on DataTypeEnum, not on the int DataType field.
        /// </summary>
        public static IEnumerable<PostChecklistItem> GetSignatures(this PostChecklist checklist)
            => checklist.Items.Where(x => x.DataTypeEnum == ChecklistItemDataTypeEnum.Signature);

        public static bool IsControlPlanRegistration(this ChecklistCompactItem item) => item.ControlPlanItemIDs?.Any() == true;

        public static bool IsMultiSelect(this APP_ChecklistTemplateItem item) => item.ValueType == TemplateValueTypeEnum.MultiSelectList || item.ValueType == TemplateValueTypeEnum.MultiSelectPerson;

        public static bool HasHelpTextOrDocument(this APP_ChecklistTemplateItem templateItem) => !string.IsNullOrWhiteSpace(templateItem.Description) || (templateItem.DescriptionFiles?.Any() == true);

        /// <summary>
        /// Returns whether the new selection differs according to UnorderedEqual. The list is
        /// assigned in every case and Value is set to null.
        /// </summary>
        public static bool UpdateListSelectionValues(this PostChecklistItem item, List<string> values)
        {
            var updatedChecklist = !item.ListSelectionValues.UnorderedEqual(values);
            item.ListSelectionValues = values;
            item.Value = null;
            return updatedChecklist;
        }

        /// <summary>
        /// The change is detected against the raw value before it is stored; the stored value is
        /// normalised by ToSimpleDateTime. Value is set to null.
        /// </summary>
        public static bool UpdateDateTimeValue(this PostChecklistItem item, DateTime? value)
        {
            var updatedChecklist = !item.DateTimeValue.IsEqual(value);
            item.DateTimeValue = value.ToSimpleDateTime();
            item.Value = null;
            return updatedChecklist;
        }

        /// <summary>
        /// Same pattern as UpdateDateTimeValue, with the stored value normalised by ToSimpleDate.
        /// </summary>
        public static bool UpdateDateValue(this PostChecklistItem item, DateTime? value)
        {
            var updatedChecklist = !item.DateValue.IsEqual(value);
            item.DateValue = value.ToSimpleDate();
            item.Value = null;
            return updatedChecklist;
        }

        /// <summary>
        /// Whether the counts changed is decided before any write. An existing SafetyCount is
        /// updated in place; otherwise a new one is created.
        /// </summary>
        public static bool UpdateCounterValue(this PostChecklistItem item, RedGreenCounterValue value)
        {
            var updatedChecklist = !item.SafetyCountValue.IsEqual(value);
            if (item.SafetyCountValue == null)
            {
                item.SafetyCountValue = new SafetyCount
                {
                    Green = value.GreenCountValue,
                    Red = value.RedCountValue,
                };
            }
            else
            {
                item.SafetyCountValue.Green = value.GreenCountValue;
                item.SafetyCountValue.Red = value.RedCountValue;
            }
            return updatedChecklist;
        }

        /// <summary>
        /// Shows "completed/count" only when the folder has a checklist type and a positive count.
        /// Example: Completed 3 and Count 10 give "3/10"; otherwise the result is empty.
        /// </summary>
        public static string GetDetails(this APP_ChecklistFolder folder) =>
            folder.ChecklistTypeID.HasValue && folder.Count > 0 ? $"{folder.Completed.ToString()}/{folder.Count.ToString()}" : string.Empty;

        /// <summary>
        /// Any type other than Checklist falls back to the folder icon.
        /// </summary>
        public static string GetIcon(this APP_ChecklistFolder folder)
        {
            switch (folder.Type)
            {
                case APP_ChecklistFolderTypeEnum.Folder:
                    return "FolderSelected.png";
                case APP_ChecklistFolderTypeEnum.Checklist:
                    return "Checklist.png";
                default:
                    return "FolderSelected.png";
            }
        }

        /// <summary>
        /// Keeps attachments with this key that are not marked deleted. A blank dynamicInstanceID
        /// matches attachments of every instance, not only those outside instances.
        /// </summary>
        public static IEnumerable<ChecklistPhoto> GetDocumentAttachments(this IEnumerable<ChecklistPhoto> attachments, string templateItemKey, string dynamicInstanceID)
            => attachments.Where(x => x.Key == templateItemKey
                                    && !x.DocumentFile.IsDeletedChecklistAttachment()
                                    && (string.IsNullOrWhiteSpace(dynamicInstanceID) || x.DynamicInstanceID == dynamicInstanceID));

        /// <summary>
        /// Counts non-image files and file-store images as documents. Local images are counted by
        /// HasAnyChecklistPhotos instead, so the two checks split non-deleted attachments between
        /// them.
        /// </summary>
        public static bool HasAnyAttachedDocuments(this IEnumerable<ChecklistPhoto> attachments, string templateItemKey, string dynamicInstanceID) =>
            attachments.Any(x => x.Key == templateItemKey
                                    && !x.DocumentFile.IsDeletedChecklistAttachment()
                                    && (!x.DocumentFile.IsImage || FieldUtilities.IsFileStoreFile(x.DocumentFile))
                                    && (string.IsNullOrWhiteSpace(dynamicInstanceID) || x.DynamicInstanceID == dynamicInstanceID));

        public static bool HasAnyChecklistPhotos(this IEnumerable<ChecklistPhoto> attachments, string templateItemKey, string dynamicInstanceID = null) =>
            attachments.Any(x => x.Key == templateItemKey
                                    && !x.DocumentFile.IsDeletedChecklistAttachment()
                                    && x.DocumentFile.IsImage
                                    && !FieldUtilities.IsFileStoreFile(x.DocumentFile)
                                    && (string.IsNullOrWhiteSpace(dynamicInstanceID) || x.DynamicInstanceID == dynamicInstanceID));

        /// <summary>
        /// Uses the same rule as the attachment filters: a blank instance ID matches tasks of every
        /// instance.
        /// </summary>
        public static bool HasAnyChecklistTasks(this IEnumerable<ViewChecklistTask> tasks, string templateItemKey, string dynamicInstanceID) =>
            tasks.Any(x => x.Key == templateItemKey && (string.IsNullOrWhiteSpace(dynamicInstanceID) || x.DynamicInstanceID == dynamicInstanceID));

        public static IEnumerable<ViewChecklistTask> GetChecklistItemTasks(this IEnumerable<ViewChecklistTask> tasks, string templateItemKey, string dynamicInstanceID) =>
            tasks.Where(x => x.Key == templateItemKey && (string.IsNullOrWhiteSpace(dynamicInstanceID) || x.DynamicInstanceID == dynamicInstanceID));

        public static Xamarin.Forms.Color GetUIColor(this ChecklistCompactItem checklist) => ColorConverter.UIntToColor(checklist.StatusColor);

        /// <summary>
        /// Both public overloads defer to the byte-array check below.
        /// </summary>
        public static bool IsDeletedChecklistAttachment(this DocumentFile item) => item.FileBytes.IsDeletedChecklistAttachment();
        public static bool IsDeletedChecklistAttachment(this PostChecklistItem item) => item.Data.IsDeletedChecklistAttachment();
        private static bool IsDeletedChecklistAttachment(this byte[] attachmentFileBytes) => attachmentFileBytes?.Length == 0; // Must be length 0, not null, to signify delete

        /// <summary>
        /// Only Attachment-type items with an upload ID count; any other data type returns false
        /// even when an upload ID is set.
        /// </summary>
        public static bool IsFileStoreFileChecklistAttachment(this PostChecklistItem item)
        {
            if (item.DataTypeEnum == ChecklistItemDataTypeEnum.Attachment)
            {
                return item.FileUploadID.HasValue;
            }
            return false;
        }

        public static bool IsFileStoreFileChecklistAttachment(this ViewChecklistItem item)
        {
            if (item.DataTypeEnum == ChecklistItemDataTypeEnum.Attachment)
            {
                return item.FileUploadID.HasValue;
            }
            return false;
        }

        /// <summary>
        /// Several template types share a cell type: Person, Company and the multi-select types map
        /// to List, Weather maps to DateTime, and SafetyIndex maps to Undefined. Any unlisted type
        /// throws NotImplementedException naming the value.
        /// </summary>
        public static RegistrationItemData.ValueType ToCellValueType(this TemplateValueTypeEnum templateValueType)
        {
            switch (templateValueType)
            {
                case TemplateValueTypeEnum.SafetyIndex:
                case TemplateValueTypeEnum.Undefined:
                    return RegistrationItemData.ValueType.Undefined;
                case TemplateValueTypeEnum.Text:
                    return RegistrationItemData.ValueType.Text;
                case TemplateValueTypeEnum.RGY:
                    return RegistrationItemData.ValueType.RGY;
                case TemplateValueTypeEnum.Integer:
                    return RegistrationItemData.ValueType.Integer;
                case TemplateValueTypeEnum.Float:
                    return RegistrationItemData.ValueType.Float;
                case TemplateValueTypeEnum.Date:
                    return RegistrationItemData.ValueType.Date;
                case TemplateValueTypeEnum.DateTime:
                case TemplateValueTypeEnum.Weather:
                    return RegistrationItemData.ValueType.DateTime;
                case TemplateValueTypeEnum.List:
                case TemplateValueTypeEnum.Person:
                case TemplateValueTypeEnum.Company:
                case TemplateValueTypeEnum.MultiSelectPerson:
                case TemplateValueTypeEnum.MultiSelectList:
                case TemplateValueTypeEnum.WorkDescription:
                    return RegistrationItemData.ValueType.List;
                case TemplateValueTypeEnum.SafetyCount:
                    return RegistrationItemData.ValueType.Counter;
                default:
                    {
                        throw new System.NotImplementedException("ToCellValueType() needs to implement " + Enum.GetName(typeof(TemplateValueTypeEnum), templateValueType));
                    }
            }
        }

        /// <summary>
        /// A file with an upload ID is resolved through the file store; otherwise FileUrl is used
        /// as given.
        /// </summary>
        public static string GetFileUrl(this RemoteDescriptionFile remoteFile) => !remoteFile.UploadID.HasValue ? remoteFile.FileUrl : FileStoreUtilities.GetURL(remoteFile.FileUrl);

        /// <summary>
        /// Allowed with write access or for a hold-points checklist; a null template gives false.
        /// </summary>
        public static bool HasWriteAccessToExistingChecklists(this APP_ChecklistTemplate template) => template?.HasWriteChecklistAccess == true || template?.IsHoldPointsChecklist == true;
    

        /// <summary>
        /// A debug build's server runs on the developer's machine: "localhost" in its links is
        /// written as the loopback address, which the device resolves to that machine here.
        /// </summary>
        public static string ReplaceLocalhostInUrlWithIP(string url) => url?.Replace("://localhost", "://127.0.0.1");
    }
}
