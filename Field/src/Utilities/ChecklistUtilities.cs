/*
 * Static helpers for checklist forms. They turn template items and stored values into display
 * text, option lists and section headers, and convert view items, photos and document files into
 * PostChecklistItem records. They decide whether cached checklists are outdated or missing photos,
 * check whether a checklist may be created and pick the page that opens it, and link checklists to
 * rooms or zones on drawings, coloring the polygons by how many checklists match. Most methods
 * read the shared ProjectCache.Instance (checklist configuration, project configuration and
 * caches), so that cache must be loaded before they are called. Items are matched across methods
 * by the unique ID string "key|dataType" with an optional "|dynamicInstanceID" suffix.
 */
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Controls;
using Common.Models;
using Common.Utilities;
using Common.Views;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Services;
using Field.Utilities.ExtensionMethods;
using Field.Views;
using Rg.Plugins.Popup.Exceptions;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Field.Utilities
{
    /// <summary>
    /// Stateless; every member is static and works on the arguments or on ProjectCache.Instance.
    /// </summary>
    public static class ChecklistUtilities
    {
        /// <summary>
        /// Finds the first ListItems entry whose Key equals the stored value and returns its
        /// display text, or null when no key matches.
        /// </summary>
        public static string GetListValue(APP_ChecklistTemplateItem item, string value) => item.ListItems.FirstOrDefault(x => x.Key == value)?.Value;

        public static string GetListValues(APP_ChecklistTemplateItem item, List<string> values)
        {
            // Each key is resolved through GetListValue in its given order, so a key with no
            // matching entry contributes a null to the joined text.
            var displayValues = values?.Select(x => GetListValue(item, x));
            return CalbedexUtil.Join(", ", displayValues);
        }

        /// <summary>
        /// The Signature value type overrides the item type, so a Header item with a Signature
        /// value still maps to Signature; any item type other than Header or Body becomes
        /// Attachment.
        /// </summary>
        public static ChecklistItemDataTypeEnum ToDataType(TemplateItemTypeEnum type, TemplateValueTypeEnum valueType)
        {
            if (valueType == TemplateValueTypeEnum.Signature)
                return ChecklistItemDataTypeEnum.Signature;

            switch (type)
            {
                case TemplateItemTypeEnum.Header:
                    return ChecklistItemDataTypeEnum.Header;

                case TemplateItemTypeEnum.Body:
                    return ChecklistItemDataTypeEnum.Body;

                default:
                    return ChecklistItemDataTypeEnum.Attachment;
            }
        }

        /// <summary>
        /// Mutates valueItem: an existing selection is never overwritten, and the default is
        /// applied only when it names a key that really exists in ListItems, so a stale default
        /// leaves the selection empty.
        /// </summary>
        public static void SetDefaultValue(APP_ChecklistTemplateItem item, PostChecklistItem valueItem)
        {
            if (item.ValueType != TemplateValueTypeEnum.List) return;

            var hasDefaultValue = !string.IsNullOrWhiteSpace(item.DefaultValue);
            var hasValue = valueItem.ListSelectionValues?.Any() ?? false;
            if (!hasValue && hasDefaultValue)
            {
                var defaultItem = item.ListItems.FirstOrDefault(x => x.Key == item.DefaultValue);
                if (defaultItem != null)
                {
                    valueItem.UpdateListSelectionValues(new List<string> { defaultItem.Key });
                }
            }
        }

        /// <summary>
        /// Returns null instead of an empty formatted string when there is nothing to show, so
        /// callers can hide the value.
        /// </summary>
        public static FormattedString GetListDisplayFormattedValue(APP_ChecklistTemplateItem templateItem, PostChecklistItem valueItem)
        {
            var label = GetDisplayValue(templateItem, valueItem);
            if (string.IsNullOrWhiteSpace(label)) return null;

            return CalbedexUtil.GetDefaultValueFormattedString(label);
        }

        /// <summary>
        /// Resolves the stored value to text by the template's value type; types with no case here,
        /// such as free text, return Value unchanged. The selected list keys are mapped to their
        /// display texts up front, and unmatched keys become null entries.
        /// </summary>
        public static string GetDisplayValue(APP_ChecklistTemplateItem templateItem, PostChecklistItem valueItem, bool colorAsFilename = true)
        {
            var multiValues = valueItem?.ListSelectionValues?.Select(x => templateItem.ListItems?.FirstOrDefault(l => l.Key == x)?.Value).ToList();
            string value = valueItem?.Value;
            string displayValue = value;
            switch (templateItem.ValueType)
            {
                case TemplateValueTypeEnum.List:
                case TemplateValueTypeEnum.Person:
                case TemplateValueTypeEnum.Company:
                    // Falls back to looking up the raw Value as a key when there is no selection
                    // or the first selected key has no text; e.g. selection ["k9"] with no "k9"
                    // entry and Value "k1" shows the text of "k1".
                    var listValue = multiValues?.FirstOrDefault() ?? templateItem.ListItems?.FirstOrDefault(x => x.Key == value)?.Value;
                    displayValue = listValue;
                    break;

                case TemplateValueTypeEnum.RGY:
                    var color = GetColor(templateItem, value);
                    // colorAsFilename chooses between an icon name for rendering and readable
                    // text; GetChecklistDetail passes false to get text.
                    displayValue = colorAsFilename ? ColorRGYUtilities.ColorToIcon(color) : ColorRGYUtilities.ColorToDisplayValue(color);
                    break;

                case TemplateValueTypeEnum.WorkDescription:
                    // Value holds the work description ID as a string. A non-numeric value breaks
                    // out and returns the raw value; a numeric ID with no match returns a single
                    // space, because null + " " + null is " ".
                    if (int.TryParse(value, out int id))
                    {
                        var wd = ProjectCache.Instance.ChecklistConfiguration.WorkDescriptions.FirstOrDefault(x => x.ID == id);
                        return wd?.NumberField + " " + wd?.Name;
                    }
                    break;

                case TemplateValueTypeEnum.MultiSelectPerson:
                case TemplateValueTypeEnum.MultiSelectList:
                    // Multi-select values are joined with " ∙ " here, while the string overload
                    // below joins with ", ".
                    displayValue = CalbedexUtil.Join(" ∙ ", multiValues);
                    break;

                case TemplateValueTypeEnum.Integer:
                    // An unparsable number gives an empty string rather than the raw text.
                    displayValue = CalbedexUtil.ParseInteger(value)?.ToString() ?? string.Empty;
                    break;

                case TemplateValueTypeEnum.Float:
                    displayValue = CalbedexUtil.ParseDouble(value)?.ToString() ?? string.Empty;
                    break;

                case TemplateValueTypeEnum.Date:
                    var dateValue = valueItem?.DateValue.ToDateTime();
                    displayValue = CalbedexUtil.FormatDate(dateValue, includeTime: false);
                    break;

                case TemplateValueTypeEnum.DateTime:
                    var dateTimeValue = valueItem?.DateTimeValue.ToDateTime();
                    displayValue = CalbedexUtil.FormatDate(dateTimeValue);
                    break;

                case TemplateValueTypeEnum.Weather:
                    displayValue = null;
                    // Without a timestamp the weather item shows nothing; with one it shows the
                    // date and time, a line break, then the stored weather text or a localized
                    // notice that it arrives after saving.
                    if (valueItem?.DateTimeValue != null)
                    {
                        var noWeaterInfoText = L.T("Weather information will be displayed after the form has been saved.");
                        var dateText = CalbedexUtil.FormatDate(valueItem.DateTimeValue.ToDateTime(), true);
                        var weatherText = string.IsNullOrWhiteSpace(valueItem.Value) ? noWeaterInfoText : valueItem.Value;
                        displayValue = dateText + "\n" + weatherText;
                    }
                    break;
            }

            return displayValue;
        }

        /// <summary>
        /// Works from a raw value and display texts the caller has already resolved. It has no
        /// Date, DateTime or Weather cases, so those types return the raw value.
        /// </summary>
        public static string GetDisplayValue(APP_ChecklistTemplateItem templateItem, string value, List<string> multiValues, bool colorAsFilename = true)
        {
            string displayValue = value;
            switch (templateItem.ValueType)
            {
                case TemplateValueTypeEnum.List:
                case TemplateValueTypeEnum.Person:
                case TemplateValueTypeEnum.Company:
                    // Same rule as the item overload: the first resolved text wins, otherwise
                    // Value is looked up as a key.
                    var listValue = multiValues?.FirstOrDefault() ?? templateItem.ListItems?.FirstOrDefault(x => x.Key == value)?.Value;
                    displayValue = listValue;
                    break;

                case TemplateValueTypeEnum.RGY:
                    var color = GetColor(templateItem, value);
                    displayValue = colorAsFilename ? ColorRGYUtilities.ColorToIcon(color) : ColorRGYUtilities.ColorToDisplayValue(color);
                    break;

                case TemplateValueTypeEnum.WorkDescription:
                    if (int.TryParse(value, out int id))
                    {
                        var wd = ProjectCache.Instance.ChecklistConfiguration.WorkDescriptions.FirstOrDefault(x => x.ID == id);
                        return wd?.NumberField + " " + wd?.Name;
                    }
                    break;

                case TemplateValueTypeEnum.MultiSelectPerson:
                case TemplateValueTypeEnum.MultiSelectList:
                    displayValue = CalbedexUtil.Join(", ", multiValues);
                    break;

                case TemplateValueTypeEnum.Integer:
                    displayValue = CalbedexUtil.ParseInteger(value)?.ToString() ?? string.Empty;
                    break;

                case TemplateValueTypeEnum.Float:
                    displayValue = CalbedexUtil.ParseDouble(value)?.ToString() ?? string.Empty;
                    break;
            }

            return displayValue;
        }

        /// <summary>
        /// Weather items keep their timestamp in DateTimeValue, the same field as DateTime items.
        /// Every other value type yields null.
        /// </summary>
        public static DateTime? GetDateValue(APP_ChecklistTemplateItem templateItem, PostChecklistItem valueItem)
        {
            DateTime? dateValue = null;
            switch (templateItem.ValueType)
            {
                case TemplateValueTypeEnum.Date:
                    dateValue = valueItem?.DateValue?.ToDateTime();
                    break;

                case TemplateValueTypeEnum.DateTime:
                case TemplateValueTypeEnum.Weather:
                    dateValue = valueItem?.DateTimeValue?.ToDateTime();
                    break;
            }

            return dateValue;
        }

        /// <summary>
        /// Only SafetyCount items produce a counter, and only when a SafetyCountValue is present;
        /// the red and green counts are copied into a new RedGreenCounterValue.
        /// </summary>
        public static RedGreenCounterValue GetCounterValue(APP_ChecklistTemplateItem templateItem, PostChecklistItem valueItem)
        {
            RedGreenCounterValue value = null;
            switch (templateItem.ValueType)
            {
                case TemplateValueTypeEnum.SafetyCount:
                    if (valueItem?.SafetyCountValue != null)
                    {
                        value = new RedGreenCounterValue(valueItem.SafetyCountValue.Red, valueItem.SafetyCountValue.Green);
                    }
                    break;
            }

            return value;
        }

        /// <summary>
        /// Builds a one-line summary for checklist lists and returns "" when the template is not in
        /// the cache. PDF-type templates contribute the fields flagged ShowPdfFieldInList; other
        /// templates contribute their header items.
        /// </summary>
        public static string GetChecklistDetail(this PostChecklist checklist, int typeID, string currentHoldPointName = null, string workPackageName = null)
        {
            var template = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(typeID);
            if (template == null) return "";
            var items = template.IsChecklistPDFType() ? template.Items.Where(x => x.ShowPdfFieldInList) : template.GetHeaderItems();
            var headerItems = new List<string>();
            if (template.IsHoldPointsChecklist)
            {
                // For hold point checklists the hold point and work package come first;
                // GetDetailItem returns null for them when the given name is blank.
                headerItems.Add(GetDetailItem(L.T("Hold point"), currentHoldPointName));
                headerItems.Add(GetDetailItem(L.T("Work package"), workPackageName));
            }

            foreach (var headerItem in items)
            {
                var valueItem = checklist.Items.FirstOrDefault(x => x.Key == headerItem.Key);
                // colorAsFilename is false so RGY values give readable text, not icon names; blank
                // results, including the single space from an unknown work description, are
                // skipped below.
                var valueRaw = GetDisplayValue(headerItem, valueItem, false);
                if (!string.IsNullOrWhiteSpace(valueRaw))
                {
                    // Line breaks are removed so the summary stays on one line; e.g. a Weather
                    // value "date\nSunny" becomes "date Sunny".
                    valueRaw = valueRaw.Replace("\r", String.Empty);
                    valueRaw = valueRaw.Replace("\n", " ");
                    var value = GetDetailItem(headerItem.Name, valueRaw);
                    headerItems.Add(value);
                }
            }

            return CalbedexUtil.Join(" ∙ ", headerItems);
        }

        /// <summary>
        /// Produces "Name: value", or null when the value is blank.
        /// </summary>
        private static string GetDetailItem(string name, string value)
        {
            string result = null;
            if (!string.IsNullOrWhiteSpace(value))
            {
                result = name + ": " + value;
            }
            return result;
        }

        /// <summary>
        /// Both overloads read the color from the item's raw string Value through
        /// ColorRGYUtilities.DataStringToColor; the template item itself is not consulted.
        /// </summary>
        public static ColorRGY GetColor(APP_ChecklistTemplateItem item, PostChecklistItem valueItem) => GetColor(item, valueItem?.Value);

        public static ColorRGY GetColor(APP_ChecklistTemplateItem item, string value) => ColorRGYUtilities.DataStringToColor(value);

        /// <summary>
        /// Returns the display texts of the list entries in template order.
        /// </summary>
        public static List<string> GetListValues(APP_ChecklistTemplateItem item)
        {
            var items = GetListItems(item);
            if (items == null) return null;

            return items.Select(x => x.Name).ToList();
        }

        /// <summary>
        /// Name is the display text and MatchName the stored key. Checked is true only when the
        /// checklist item's selection contains that key, so a null checklistItem leaves every entry
        /// unchecked. A template with no ListItems yields an empty list, not null.
        /// </summary>
        public static List<ListItem> GetListItems(APP_ChecklistTemplateItem item, PostChecklistItem checklistItem = null)
        {
            var result = item.ListItems?.Select(x => new ListItem
            {
                Name = x.Value,
                MatchName = x.Key,
                Checked = checklistItem?.ListSelectionValues?.Contains(x.Key) == true
            }).ToList();
            if (result == null) result = new List<ListItem>();
            return result;
        }

        /// <summary>
        /// Each entry shows the number and name, and is checked when its ID, as a string, equals
        /// the item's stored Value. Unlike GetListItems, this returns null when the configuration
        /// has no work descriptions.
        /// </summary>
        public static List<ListItem> GetWorkDescriptionItems(PostChecklistItem checklistItem = null)
        {
            var checklistConfiguration = ProjectCache.Instance.ChecklistConfiguration;
            var result = checklistConfiguration.WorkDescriptions?.Select(x => new ListItem
            {
                Name = CalbedexUtil.Join(" ", x.NumberField, x.Name),
                ID = x.ID,
                Checked = x.ID.ToString() == checklistItem?.Value,
            }).ToList();
            return result;
        }

        /// <summary>
        /// A count of zero drops the " (n)" suffix. Passing no plannedCount leaves out the Planned
        /// option, and when it is given it is inserted first. E.g. started 3, completed 0, planned
        /// 2 gives "Planned (2)", "Started (3)", "Completed". Option IDs are the enum names, which
        /// ToChecklistStatus parses back.
        /// </summary>
        public static List<SegmentedControlOption> GetStatusSegmentedControlOptions(int startedCount, int completedCount, int? plannedCount = null)
        {
            string startedCountText = startedCount == 0 ? "" : " (" + startedCount.ToString() + ")";
            string completedCountText = completedCount == 0 ? "" : " (" + completedCount.ToString() + ")";
            string plannedCountText = plannedCount == 0 ? "" : " (" + plannedCount.ToString() + ")";

            List<SegmentedControlOption> options = new List<SegmentedControlOption>() {
                new SegmentedControlOption(ChecklistStatusEnum.Started.ToString()) { Text = ToString(ChecklistStatusEnum.Started) + startedCountText },
                new SegmentedControlOption(ChecklistStatusEnum.Completed.ToString()) { Text = ToString(ChecklistStatusEnum.Completed) + completedCountText },
            };

            if (plannedCount != null)
                options.Insert(0, new SegmentedControlOption(ChecklistStatusEnum.Planned.ToString()) { Text = ToString(ChecklistStatusEnum.Planned) + plannedCountText });

            return options;
        }

        /// <summary>
        /// Returns localized plural labels; statuses other than these three return null.
        /// </summary>
        public static string ToString(ChecklistStatusEnum status)
        {
            switch (status)
            {
                case ChecklistStatusEnum.Completed: return L.T("Completed (pl)", "Completed");
                case ChecklistStatusEnum.Started: return L.T("Started (pl)", "Started");
                case ChecklistStatusEnum.Planned: return L.T("Planned (pl)", "Planned");
                default: return null;
            }
        }

        /// <summary>
        /// Inverse of the enum-name option IDs above. It needs an exact, case-sensitive match, and
        /// any other string, null included, throws ArgumentOutOfRangeException.
        /// </summary>
        public static ChecklistStatusEnum ToChecklistStatus(this string type)
        {
            if (type == ChecklistStatusEnum.Completed.ToString()) return ChecklistStatusEnum.Completed;
            if (type == ChecklistStatusEnum.Started.ToString()) return ChecklistStatusEnum.Started;
            if (type == ChecklistStatusEnum.Planned.ToString()) return ChecklistStatusEnum.Planned;

            throw new ArgumentOutOfRangeException("Failed to convert checklist status " + type + " to ChecklistStatusEnum.");
        }

        /// <summary>
        /// Removes the local copy of the checklist only when IsOutdated reports it outdated; with
        /// the default argument a checklist missing from either cache does not count as outdated.
        /// </summary>
        public static void DeleteIfOutdated(int checklistID)
        {
            var outdated = IsOutdated(checklistID);
            if (!outdated) return;

            ProjectCache.Instance.GetChecklistCache().Delete(checklistID);
        }

        /// <summary>
        /// Compares the local cache entry's Modified time with the server list entry's Modified
        /// time. If that alone is not outdated and the checklist is managed by a task, it also
        /// compares the local time with that task's ModifiedDate, so a newer task edit makes the
        /// checklist outdated. nonExistingIsOutdated is passed to both comparisons.
        /// </summary>
        public static bool IsOutdated(int checklistID, bool nonExistingIsOutdated = false)
        {
            var instance = ProjectCache.Instance;

            var cache = instance.GetChecklistCache().GetEntry(checklistID);
            var modified = cache?.Modified;

            var listEntry = instance.GetChecklistListCache().Get(checklistID);
            var serverModified = listEntry?.Modified;

            bool result = RegistrationUtilities.IsOutdated(modified, serverModified, nonExistingIsOutdated);

            bool managingTaskIsOutdated = cache?.ManagedByCommentID != null;
            if (!result && managingTaskIsOutdated)
            {
                var allTasks = ProjectCache.Instance.GetTaskListCache().GetItem(cache.ManagedByCommentID.Value);
                var serverModifiedTask = allTasks?.ModifiedDate;
                result = RegistrationUtilities.IsOutdated(modified, serverModifiedTask, nonExistingIsOutdated);
            }

            return result;
        }

        /// <summary>
        /// A cached checklist counts as incomplete when any of its photos is missing from
        /// DataCache.
        /// </summary>
        private static bool IsIncomplete(int checklistID)
        {
            var checklist = ProjectCache.Instance.GetChecklistCache().GetChecklist(checklistID);
            var attachments = OfflineUtilities.GetPhotos(checklist);
            return attachments.Any(attachment => !DataCache.Instance.Contains(attachment));
        }

        /// <summary>
        /// Returns the IDs that need refreshing. Here a checklist missing from a cache counts as
        /// outdated, and a null sequence gives an empty list.
        /// </summary>
        public static List<int> GetOutdatedOrIncomplete(this IEnumerable<ChecklistCompactItem> checklists) =>
            checklists?.Where(c => IsOutdated(c.ID, true) || IsIncomplete(c.ID)).Select(c => c.ID).ToList() ?? new List<int>();

        /// <summary>
        /// The error texts are filled even when the template exists, so callers must check result
        /// first. error2 is set only while the project configuration is updating, to suggest a
        /// retry.
        /// </summary>
        public static (APP_ChecklistTemplate template, bool result, string error1, string error2) IsChecklistTemplateAvailable(int typeID)
        {
            var template = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(typeID);
            var result = template != null;
            var error1 = L.T("Template is not available");
            var error2 = ProjectCache.Instance.ProjectConfiguration.Updating ? L.T("Please try again.") : null;
            return (template, result, error1, error2);
        }

        public static Label GetLabelParsedForUrls(string rawText)
        {
            // Plain text gets an unstyled span; a link span is green, underlined, and opens its
            // Uri when tapped.
            Span CreateSpan(string text, Uri uri)
            {
                var span = new Span { Text = text };

                if (uri == null)
                    return span;

                span.GestureRecognizers.Add(new TapGestureRecognizer { Command = new ClickCommand(o => Device.OpenUri(uri)) });
                span.TextColor = CalbedexUtil.CalbedexGreenColor;
                span.TextDecorations = TextDecorations.Underline;

                return span;
            }

            int index = 0;
            var helpTextLinks = GetChecklistHelpTextLinks(rawText);
            var helpLabel = new FormattedString();
            helpTextLinks.ForEach(x =>
            {
                // Add text before url
                helpLabel.Spans.Add(CreateSpan(rawText.Substring(index, x.FirstIndexInString - index), null));
                helpLabel.Spans.Add(CreateSpan(x.UrlLink, x.Uri));
                // Links arrive in ascending, non-overlapping order from Regex.Matches, so each
                // Substring start stays at or before the next link.
                index = x.LastIndexInString;
            });

            // The text after the last link is always appended, even when it is empty or there were
            // no links at all.
            helpLabel.Spans.Add(CreateSpan(rawText.Substring(index), null));

            return new Label { Margin = new Thickness(10), FormattedText = helpLabel };
        }

        public static List<ChecklistHelpTextLink> GetChecklistHelpTextLinks(string helpText)
        {
            var helpLinkList = new List<ChecklistHelpTextLink>();
            var urlMatches = Regex.Matches(helpText, @"((http|https)\:\/\/|www\.)[a-zA-Z0-9\-\.]+\.[a-zA-Z0-9]{2,63}(\/\S*)?",
                RegexOptions.Singleline);
            foreach (Match match in urlMatches)
            {
                Uri.TryCreate(match.Value, UriKind.Absolute, out var validUri);
                if (validUri == null)
                {
                    // try to add http
                    Uri.TryCreate("http://" + match.Value, UriKind.Absolute, out validUri);
                }

                // Matches that still cannot be parsed are skipped, so their text stays plain.
                if (validUri == null) continue;

                var helpLink = new ChecklistHelpTextLink
                {
                    FirstIndexInString = match.Index,
                    LastIndexInString = match.Index + match.Length,
                    UrlLink = match.Value,
                    Uri = validUri
                };

                helpLinkList.Add(helpLink);
            }

            return helpLinkList;
        }

        /// <summary>
        /// Walks the display items in order until it reaches the given item, matched by template
        /// key and dynamic instance. It remembers the most recent Heading and the Subheadings that
        /// follow it, so the header describes the section that contains the item. If the item is
        /// not found, the whole list is walked.
        /// </summary>
        public static FormattedString GetItemHeader(this List<ChecklistDisplayItem> items, ChecklistDisplayItem item, APP_ChecklistTemplate template)
        {
            string sectionHeading = null;
            string instanceName = null;
            var subheadings = new List<string>();

            foreach (var current in items)
            {
                var sameDynamicGroup = current.TemplateItem.Key == item.TemplateItem.Key && IsSameDynamicInstance(current.ChecklistItem.DynamicInstanceID, item.ChecklistItem.DynamicInstanceID);
                if (sameDynamicGroup) break;

                if (current.TemplateItem.ValueType == TemplateValueTypeEnum.Heading)
                {
                    sectionHeading = current.TemplateItem.Name;
                    // A new Heading starts a new section, so subheadings from earlier sections are
                    // dropped.
                    subheadings.Clear();
                }

                if (current.TemplateItem.ValueType == TemplateValueTypeEnum.Subheading)
                {
                    subheadings.Add(current.TemplateItem.Name);
                }
            }

            if (!string.IsNullOrEmpty(item.ChecklistItem.DynamicInstanceID))
            {
                // The instance name comes from the first item that shares the same dynamic
                // instance ID.
                instanceName = items.FirstOrDefault(x => x.ChecklistItem.DynamicInstanceID == item.ChecklistItem.DynamicInstanceID)?.DynamicInstanceName;
            }

            var res = new FormattedString();

            if (template.IsHoldPointsChecklist)
            {
                // First requires the template's HoldPoints to contain the item's HoldPointID. On
                // iOS the body font size is raised by 0.2.
                var holdPointName = template.HoldPoints.First(x => x.ID == item.TemplateItem.HoldPointID).Name;
                res.Spans.Add(new Span { Text = holdPointName, TextColor = Color.DimGray, FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)) + (Device.RuntimePlatform == Device.iOS ? 0.2 : 0) });
            }

            if (!string.IsNullOrWhiteSpace(sectionHeading))
            {
                res.Spans.Add(new Span { Text = sectionHeading, TextColor = Color.DimGray, FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)) + (Device.RuntimePlatform == Device.iOS ? 0.2 : 0) });
            }

            if (subheadings.Any())
            {
                subheadings.ForEach(subheading =>
                 {
                     // Each subheading goes on its own line, and the instance name below is placed
                     // after an empty line.
                     res.Spans.Add(new Span { Text = "\n" + subheading, TextColor = Color.Gray, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
                 });
            }

            if (!string.IsNullOrWhiteSpace(instanceName))
            {
                res.Spans.Add(new Span { Text = "\n\n" + instanceName, TextColor = Color.FromHex("#9B9B9B"), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
            }

            // Returns null when there is no hold point, heading, subheading or instance name, so
            // callers can omit the header.
            if (!res.Spans.Any()) return null;

            return res;
        }

        /// <summary>
        /// Copies the view item field by field; the list selection's key/value pairs are reduced to
        /// their keys, the form PostChecklistItem stores.
        /// </summary>
        public static PostChecklistItem ToPost(this ViewChecklistItem item)
        {
            var result = new PostChecklistItem
            {
                ID = item.ID,
                Comment = item.Comment,
                DataType = item.DataType,
                DataTypeEnum = item.DataTypeEnum,
                Guid = item.Guid,
                Key = item.Key,
                Value = item.Value,
                DateValue = item.DateValue,
                DateTimeValue = item.DateTimeValue,
                ListSelectionValues = item.ListSelectionValues?.Select(x => x.Key).ToList(),
                DynamicInstanceID = item.DynamicInstanceID,
                SafetyCountValue = item.SafetyCountValue
            };

            return result;
        }

        public static PostChecklistItem ToPost(DocumentFile documentFile, string key, string dynamicInstanceId, bool includeData = true)
        {
            // When Data holds an int it is an existing upload ID, which is passed as FileUploadID;
            // in that case images also keep their caption as the filename.
            bool intGuid = documentFile.Data is int;
            var result = new PostChecklistItem
            {
                ID = 0,
                Key = key,
                Value = DataCache.Instance.RemoveAuthFromUrl(documentFile.OriginalPath),
                Filename = documentFile.IsImage && !intGuid ? string.Empty : documentFile.Caption,
                Filetype = documentFile.FileExtension,
                DataType = 3,
                Guid = string.IsNullOrEmpty(documentFile.Guid) ? Guid.NewGuid().ToString() : documentFile.Guid,
                Data = includeData || documentFile.IsDeletedChecklistAttachment() ? documentFile.FileBytes : null,
                Metadata = documentFile.Metadata?.Select(x => new KeyValueShared { Key = "exif." + x.Key, Value = x.Value }).ToList(),
                DataTypeEnum = ChecklistItemDataTypeEnum.Attachment,
                DynamicInstanceID = dynamicInstanceId,
                FileUploadID = intGuid ? (int?)documentFile.Data : null
            };

            return result;
        }

        /// <summary>
        /// Posts the photo with its file bytes.
        /// </summary>
        public static PostChecklistItem ToPost(this ChecklistPhoto photo)
        {
            return ToPost(photo.DocumentFile, photo.Key, photo.DynamicInstanceID);
        }

        /// <summary>
        /// Same mapping as above, but without bytes unless the attachment is a deleted one.
        /// </summary>
        public static PostChecklistItem ToPostWithoutData(ChecklistPhoto photo)
        {
            return ToPost(photo.DocumentFile, photo.Key, photo.DynamicInstanceID, false);
        }

        /// <summary>
        /// Checks run in order (missing template, deactivated, location disabled only when
        /// checkIsLocationActive is set, no write access), and the first failure returns its
        /// localized message. On success it returns a new checklist with a fresh Guid, a fresh
        /// HoldPointRevisionGuid, the template ID and an empty item list.
        /// </summary>
        public static (PostChecklist checklist, bool result, string error1, string error2) CanCreateChecklist(APP_ChecklistTemplate template, bool checkIsLocationActive = false)
        {
            if (template == null)
            {
                return (null, false, L.T("Template not available"), null);
            }

            if (!template.IsActive)
            {
                return (null, false, string.Format(L.T("Checklist type '{0}' is deactivated"), template.Name), null);
            }

            if (checkIsLocationActive && !template.IsLocationActive)
            {
                return (null, false, string.Format(L.T("Location is disabled for checklist type '{0}'"), template.Name), null);
            }

            if (!template.HasWriteChecklistAccess)
            {
                return (null, false, string.Format(L.T("You do not have permission to create checklist type '{0}'"), template.Name), null);
            }

            var checklist = new PostChecklist { Guid = Guid.NewGuid().ToString(), HoldPointRevisionGuid = Guid.NewGuid().ToString(), TemplateID = template.ID, Items = new List<PostChecklistItem>() };
            return (checklist, true, null, null);
        }

        /// <summary>
        /// Looks up the template by type ID; an unknown ID fails with "Template not available".
        /// </summary>
        public static (PostChecklist checklist, bool result, string error1, string error2) CanCreateChecklist(int typeID, bool checkIsLocationActive = false) =>
                    CanCreateChecklist(ProjectCache.Instance.ChecklistConfiguration.GetTemplate(typeID), checkIsLocationActive);

        /// <summary>
        /// The BIM selection is built even when the checklist cannot be created, so callers must
        /// check result before using either value.
        /// </summary>
        public static (PostChecklist checklist, bool result, string error1, string error2, BimSelection selection) CanCreateNewPlannedChecklist(
            int typeID, LocationCompactItem location)
        {
            var (checklist, result, error1, error2) = CanCreateChecklist(typeID);
            var selection = GetPlannedRegistrationBimSelection(location);
            return (checklist, result, error1, error2, selection);
        }

        public static BimSelection GetPlannedRegistrationBimSelection(LocationCompactItem location)
        {
            // A planned checklist without a location is created without one.
            if (location == null)
                return null;
            // Starts from the location's own position, then copies the planned 3D element name and
            // properties when present.
            var plannedSelection = BimSelection.From(location.ToPostLocation());
            if (location.Planned3DElementData != null)
            {
                plannedSelection.ElementName = location.Planned3DElementData.ElementName;
                plannedSelection.ElementProperties = location.Planned3DElementData.Properties;
            }

            // Projects the world position onto the 2D map, so WorldPosition must have a value; the
            // target position is cleared.
            plannedSelection.MapPosition = plannedSelection.Mapping.To2D(plannedSelection.WorldPosition.Value);
            plannedSelection.TargetPosition = null;

            return plannedSelection;
        }

        /// <summary>
        /// Option Data holds what is stored in Value: the list key for list types and the ID string
        /// for work descriptions, which GetDisplayValue parses back with int.TryParse. Value types
        /// with no options give an empty list.
        /// </summary>
        public static List<SegmentedControlOption> GetSegmentedControlOptions(APP_ChecklistTemplateItem templateItem)
        {
            switch (templateItem.ValueType)
            {
                case TemplateValueTypeEnum.List:
                case TemplateValueTypeEnum.Person:
                case TemplateValueTypeEnum.Company:
                    return GetListItems(templateItem).Select(x => new SegmentedControlOption(x.Name) { Text = x.Name, Data = x.MatchName }).ToList();

                case TemplateValueTypeEnum.RGY:
                    return ColorRGYUtilities.GetColorSegmentedControlOptions();

                case TemplateValueTypeEnum.WorkDescription:
                    return ProjectCache.Instance.ChecklistConfiguration.WorkDescriptions.Select(x => new SegmentedControlOption(x.NumberField + " " + x.Name) { Text = x.NumberField + " " + x.Name, Data = x.ID.ToString() }).ToList();
            }

            return new List<SegmentedControlOption>();
        }

        /// <summary>
        /// Builds the full option list and lets its CanShowSegmentedControl extension decide.
        /// </summary>
        public static bool CanShowSegmentedControl(APP_ChecklistTemplateItem templateItem) =>
            GetSegmentedControlOptions(templateItem).CanShowSegmentedControl();

        /// <summary>
        /// Combines a 14-digit UTC timestamp with the first 8 hex characters of a new GUID, giving
        /// a 23-character ID separated by "-".
        /// </summary>
        public static string GenerateDynamicInstanceID()
        {
            var itemGuid = Guid.NewGuid().ToString().Split('-').First();
            var utcNow = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            return $"{utcNow}-{itemGuid}";
        }

        /// <summary>
        /// E.g. ("Pump", 2) gives "2 Pump".
        /// </summary>
        public static string GetDynamicInstanceName(string templateItemName, int instanceNumber)
        {
            return string.Format("{0} {1}", instanceNumber, templateItemName);
        }

        /// <summary>
        /// Null and empty IDs count as the same instance, so items outside any repeated group match
        /// each other.
        /// </summary>
        public static bool IsSameDynamicInstance(this string dynamicInstanceID1, string dynamicInstanceID2) =>
            string.Equals(dynamicInstanceID1 ?? string.Empty, dynamicInstanceID2 ?? string.Empty);

        /// <summary>
        /// Each flag is false when no project is loaded.
        /// </summary>
        public static bool AllowDynamicItemAttachments => ProjectCache.Instance.ProjectConfiguration.Project?.EnableRepetitionFieldAttachmentPhotoAndDocument ?? false;

        public static bool AllowDynamicItemTasks => ProjectCache.Instance.ProjectConfiguration.Project?.EnableRepetitionFieldAttachmentTask ?? false;

        public static bool AllowDynamicItemComment => ProjectCache.Instance.ProjectConfiguration.Project?.EnableRepetitionFieldComment ?? false;

        /// <summary>
        /// Builds "key|dataType", using the enum's numeric value, and appends "|dynamicInstanceID"
        /// for repeated items; e.g. key "A1" in instance "X" gives "A1|n|X", where n is the number
        /// of the data type.
        /// </summary>
        private static string GetChecklistItemUniqueID(ChecklistItemDataTypeEnum dataType, string templateItemKey, string dynamicInstanceID)
        {
            string str = string.Format("{0}|{1}", templateItemKey, (int)dataType);
            if (!string.IsNullOrEmpty(dynamicInstanceID))
            {
                str = str + "|" + dynamicInstanceID;
            }

            return str;
        }

        /// <summary>
        /// Uses ToDataType, so a template item and its posted value produce the same ID whenever
        /// the posted DataTypeEnum matches that mapping.
        /// </summary>
        public static string GetChecklistItemUniqueID(this APP_ChecklistTemplateItem templateItem, string dynamicInstanceID)
        {
            return GetChecklistItemUniqueID(ToDataType(templateItem.Type, templateItem.ValueType), templateItem.Key, dynamicInstanceID);
        }

        public static string GetChecklistItemUniqueID(this PostChecklistItem post)
        {
            return GetChecklistItemUniqueID(post.DataTypeEnum, post.Key, post.DynamicInstanceID);
        }

        /// <summary>
        /// Returns the text before the first '|'; a key that itself contains '|' would be cut at
        /// that character.
        /// </summary>
        public static string ExtractKeyFromChecklistItemUniqueID(string uniqueID)
        {
            return uniqueID.Split('|').First();
        }

        /// <summary>
        /// Creates a new ListItemCell for each row.
        /// </summary>
        public static DataTemplate SelectItemPageDataTemplate =>
               new DataTemplate(() => new ListItemCell());

        public static Page GetChecklistPageWithOutboxCheck(int checklistTypeID, int checklistID, string title = null)
        {
            // An unsent outbox action that still holds data opens the compose page from that local
            // data, so pending edits are shown instead of the stored checklist; title is passed as
            // the identification field.
            var outbox = Outbox<ChecklistAction>.Instance.GetAction(checklistID);
            if (outbox?.Data != null)
            {
                return ChecklistUtilities.GetComposeChecklistPage(outbox.Data, outbox.TypeID);
            }
            return GetChecklistPage(checklistTypeID, checklistID, title);
        }

        /// <summary>
        /// Returns null after starting an error alert, which is not awaited, when the template is
        /// not cached. PDF-type templates open read-only when the user lacks write access. Other
        /// templates without write access to existing checklists show a server-rendered PDF printed
        /// through the print service, and the rest open the editable compose page.
        /// </summary>
        public static Page GetChecklistPage(int checklistTypeID, int checklistID, string identificationField)
        {
            var template = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(checklistTypeID);
            if (template == null)
            {
                var task = CalbedexUtil.GetCurrentPage().DisplayAlert(L.T("Error"), L.T("Checklist template is not available."), L.T("OK"));
                return null;
            }

            if (template.IsChecklistPDFType())
            {
                var readOnly = !template.HasWriteChecklistAccess;
                return new ComposeChecklistPDFPage(checklistID, identificationField, readOnly);
            }

            if (!template.HasWriteAccessToExistingChecklists())
            {
                return PDFViewerPage.GetPage(() => Task.Run(async () =>
                    (await (await WS.GetPrintService()).PrintChecklistAsync(checklistID, new ChecklistExportSettings())).Value), identificationField, true);
            }
            return new ComposeChecklistPage(checklistID, identificationField, true);
        }

        /// <summary>
        /// The template must exist in the cache; its PDF flag selects the compose page type, and
        /// both page types receive the selection and planned ID.
        /// </summary>
        public static Page GetComposeChecklistPage(PostChecklist checklist, int typeID, BimSelection selection = null, bool recovered = false, int? plannedID = null)
        {
            var template = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(typeID);

            if (!template.IsChecklistPDFType())
            {
                return new ComposeChecklistPage(checklist, typeID, selection, recovered, plannedID);
            }
            else
            {
                return new ComposeChecklistPDFPage(checklist, typeID, selection, plannedID);
            }
        }

        public static List<ChecklistCompactItem> GetChecklistsInRoom(List<ChecklistCompactItem> checklists, string roomExternalID)
        {
            // Only a checklist's first location is compared, and a null input list gives an empty
            // result.
            var result = checklists?.Where(c => c.Locations?.Any() == true && c.Locations.First().RoomExternalID == roomExternalID).ToList();
            if (result == null) result = new List<ChecklistCompactItem>();
            return result;
        }

        public static List<ChecklistCompactItem> GetChecklistsInZone(List<ChecklistCompactItem> checklists, string zoneName)
        {
            // A checklist matches when its first location's zones include the zone name.
            var result = checklists?.Where(c => c.Locations?.Any() == true && (c.Locations.First().Zones?.Contains(zoneName) ?? false)).ToList();
            if (result == null) result = new List<ChecklistCompactItem>();
            return result;
        }

        /// <summary>
        /// The link type comes from the template named by the filter. For zone-layer links, the
        /// selection's zone in that layer selects the checklists; for room links, the selection's
        /// room does. In every other case, the link type and template are still returned with an
        /// empty list.
        /// </summary>
        public static (LocationLinkTypeEnum? linkType, List<ChecklistCompactItem> checklists, APP_ChecklistTemplate template, APP_Zone zone) GetLinkedChecklists(
            List<ChecklistCompactItem> checklists, ChecklistFilter checklistFilter, BimSelection selection)
        {
            var (linkType, template, zoneLayer) = GetLocationLinkType(checklistFilter);

            if (linkType.HasValue)
            {
                switch (linkType.Value)
                {
                    case LocationLinkTypeEnum.ZoneLayer:
                        if (selection?.Zones != null)
                        {
                            var zone = ZoneUtilities.GetZone(selection.Zones, zoneLayer);
                            if (zone != null)
                            {
                                var clist = GetChecklistsInZone(checklists, zone.Name);
                                return (linkType, clist, template, zone);
                            }
                        }
                        break;

                    case LocationLinkTypeEnum.Room:
                        if (selection?.Room != null)
                        {
                            var clist = GetChecklistsInRoom(checklists, selection.Room.ExternalID);
                            return (linkType, clist, template, null);
                        }
                        break;
                }
            }

            return (linkType, new List<ChecklistCompactItem>(), template, null);
        }

        /// <summary>
        /// In form mode with room linking, rooms are always visible and colored by their linked
        /// checklists; otherwise they appear only when selected, in the standard green. In form
        /// mode with zone-layer linking, zones on the template's layer are colored by linked
        /// checklists and all other zones are hidden; otherwise zones appear only when selected, in
        /// their own color.
        /// </summary>
        public static void UpdateDrawingPolygonColors(RegistrationMode mode, ChecklistFilter filter, List<RoomDrawingPolygon> rooms, List<ZoneDrawingPolygon> zones, List<ChecklistCompactItem> checklists)
        {
            var (linkType, _, zoneLayer) = GetLocationLinkType(filter);
            if (linkType == LocationLinkTypeEnum.Room && mode == RegistrationMode.Form)
            {
                rooms?.ForEach(room =>
                {
                    room.Visible = DrawingPolygon.Visibility.AlwaysVisible;
                    room.Color = GetLinkedChecklistsColor(GetChecklistsInRoom(checklists, room.ExternalID));
                });
            }
            else
            {
                rooms?.ForEach(room =>
                {
                    room.Visible = DrawingPolygon.Visibility.VisibleWhenSelected;
                    room.Color = CalbedexUtil.CalbedexGreenUint;
                });
            }

            if (linkType == LocationLinkTypeEnum.ZoneLayer && mode == RegistrationMode.Form && zones != null)
            {
                zones.ForEach(zone =>
                {
                    if (zoneLayer.ID == zone.LayerID)
                    {
                        zone.Visible = DrawingPolygon.Visibility.AlwaysVisible;
                        zone.Color = GetLinkedChecklistsColor(GetChecklistsInZone(checklists, zone.ZoneName));
                    }
                    else
                    {
                        zone.Visible = DrawingPolygon.Visibility.Hidden;
                    }
                });
            }
            else
            {
                zones?.ForEach(zone =>
                {
                    zone.Visible = DrawingPolygon.Visibility.VisibleWhenSelected;
                    zone.Color = zone.Zone.Color;
                });
            }
        }

        /// <summary>
        /// No linked checklists gives gray 0xAAAAAA, exactly one gives that checklist's status
        /// color, and two or more give the shared multiple-checklist color.
        /// </summary>
        public static uint GetLinkedChecklistsColor(List<ChecklistCompactItem> checklists)
        {
            switch (checklists.Count)
            {
                case 0:
                    return 0xAAAAAA;

                case 1:
                    return checklists.First().StatusColor;

                default:
                    return FieldUtilities.MultipleLinkedChecklistColor;
            }
        }

        /// <summary>
        /// Returns the template's link type only when the filter names a type. The zone layer is
        /// resolved only for zone-layer links whose template has a ZoneLayerID, and is null
        /// otherwise.
        /// </summary>
        public static (LocationLinkTypeEnum? linkType, APP_ChecklistTemplate template, APP_ZoneLayer zoneLayer) GetLocationLinkType(ChecklistFilter filter)
        {
            if (filter != null)
            {
                if (filter.TypeID.HasValue)
                {
                    var template = ProjectCache.Instance.ChecklistConfiguration.GetTemplate(filter.TypeID.Value);
                    if (template?.LocationLinkType == LocationLinkTypeEnum.ZoneLayer)
                    {
                        if (template.ZoneLayerID.HasValue)
                        {
                            var zoneLayer = ProjectCache.Instance.ProjectConfiguration.GetZoneLayer(template.ZoneLayerID.Value);
                            return (template.LocationLinkType, template, zoneLayer);
                        }
                    }

                    return (template?.LocationLinkType, template, null);
                }
            }

            return (null, null, null);
        }

        /// <summary>
        /// Each distinct type ID is checked once; the result is true when any of those templates
        /// grants write access to existing checklists.
        /// </summary>
        public static bool AnyChecklistCompactItemsWithWriteAccess(IEnumerable<ChecklistCompactItem> items) =>
            items.Select(item => item.TypeID).Distinct().Any(typeID => ProjectCache.Instance.ChecklistConfiguration.GetTemplate(typeID).HasWriteAccessToExistingChecklists());

        /// <summary>
        /// Keeps only the items whose template grants write access to existing checklists, in their
        /// original order.
        /// </summary>
        public static List<ChecklistCompactItem> RemoveItemsWithoutWriteAccess(IEnumerable<ChecklistCompactItem> items) =>
            items.Where(item => ProjectCache.Instance.ChecklistConfiguration.GetTemplate(item.TypeID).HasWriteAccessToExistingChecklists()).ToList();
    }
}
