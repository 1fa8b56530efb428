/*
 * Builds and drives an editable checklist form on top of a ComposeChecklistViewModel. Once the
 * view model is ready, the template's header and body items become form entries in a single
 * section: either one flat list or, for hold-point checklists, a master block followed by one
 * block per sub hold point. Each generated entry's UID is mapped to its template item and
 * checklist value item, and edit callbacks, visibility updates, calculations and refreshes all use
 * that map to find the data behind an entry. Edits flow from entry callbacks into view model
 * update calls and then back into the entries' display values, and repeating (dynamic) items can
 * be added or deleted in place. Child pages and popups are pushed for list choices, signatures,
 * locations, work packages, return messages and tasks, and their handlers are detached when they
 * close. A save raised by the view model pops the modal page and reports a RegistrationSentResult
 * through RegistrationSentCallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Field.Caching;
using Field.Controls.Form;
using Field.Models;
using Field.Service;
using Field.Views.Popups;
using Field.Utilities;
using Field.ViewModels;

using Common;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views.Popups;

namespace Field.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ComposeChecklistPage : ExtendedContentPage, IComposePage
	{
		ComposeChecklistViewModel ViewModel;
		/// <summary>
		/// Maps each UID produced by GetChecklistFormEntry to the template item and checklist value
		/// item behind it. Section spacers, plain headings, add buttons and hold point headings are
		/// never added. For that reason ShowVisibleItemsOnly uses TryGetValue, while UpdateItems
		/// and UpdateCalculation index it directly only for entry types that GetChecklistFormEntry
		/// creates.
		/// </summary>
		readonly Dictionary<string, ChecklistDisplayItem> EntryTemplateDictionary;
		/// <summary>
		/// UID of the heading for the view model's current hold point, recorded only while sub hold
		/// points are built in GetHoldPointEditItems. While it is null or blank,
		/// ScrollToHoldPointEntry returns without scrolling.
		/// </summary>
		string CurrentHoldPointHeaderEntryUID = null;
		/// <summary>
		/// Set by GetHoldPointEditItems when the current hold point is editable. SetupFormViewItems
		/// clears it before scrolling, so each build scrolls at most once.
		/// </summary>
		bool AutoScrollToEntry = false;
		/// <summary>
		/// UID of the one section that new dynamic instance entries are inserted into. It is
		/// assigned by GetEditItems or GetHoldPointEditItems, so it is only meaningful after the
		/// form has been built.
		/// </summary>
		public string MainSectionUID;
		/// <summary>
		/// Result slot for the task compose page opened by BeginComposeTask. It is completed by
		/// that page's callback, or with null when a newer BeginComposeTask call replaces it.
		/// </summary>
		TaskCompletionSource<ViewChecklistTask> AddTaskAttachmentCompletionSource;
		public Action<RegistrationSentResult> RegistrationSentCallback { get; set; }
		/// <summary>
		/// Builds a new list on every access by concatenating each section's children in order.
		/// Callers can therefore remove entries from EditView while walking the returned list.
		/// </summary>
		public List<FormEntry> EditViewFormEntries => EditView.Items.SelectMany(x => x.Children).ToList();

		public ComposeChecklistPage(int checklistID, string title = null, bool getFromCache = true) : this(new ComposeChecklistViewModel(checklistID, title, true))
		{ }

		/// <summary>
		/// Starts from a PostChecklist with an optional type, BIM selection and planned ID. The
		/// recovered flag is forwarded so the private constructor can skip the toolbar title
		/// command for recovered checklists.
		/// </summary>
		public ComposeChecklistPage(PostChecklist checklist, int? typeID, BimSelection selection = null, bool recovered = false, int? plannedID = null) : this(new ComposeChecklistViewModel(checklist, typeID, plannedID, selection), recovered)
		{ }

		/// <summary>
		/// All public constructors end here. The view model is wired and Saved is subscribed before
		/// InitializeComponent. The toolbar is set up at once, which before readiness yields only
		/// the iOS close button, because GetToolbarItems returns early. The form is built now if
		/// the view model is ready, otherwise from the Ready event.
		/// </summary>
		ComposeChecklistPage(ComposeChecklistViewModel viewModel, bool recovered = false)
		{
			ViewModel = viewModel;
			ViewModel.SetViewModel(this);
			EntryTemplateDictionary = new Dictionary<string, ChecklistDisplayItem>();
			ViewModel.LocationChanged = false;
			ViewModel.Saved += ViewModel_Saved;

			InitializeComponent();

			SetupToolbarItems();
			// When not ready, only ViewModel_Ready builds the form. It rebuilds the toolbar as
			// well, so the Save and hold point buttons appear at that point.
			if (ViewModel.IsReady)
				SetupFormViewItems();
			else
				ViewModel.Ready += ViewModel_Ready;

			// The title button that opens the registration type picker is offered only when the
			// view model allows it and the page was not opened from recovered data.
			if (ViewModel.ShowToolbarTitleButton && !recovered)
				SetToolbarTitleCommand(new ClickCommand(ToolbarTitleClicked));

		}

        /// <summary>
        /// Opens the registration type picker on the main thread with the current template type,
        /// location and sent callback. IsChanged is passed as ConfirmBeforeSelection.
        /// </summary>
        void ToolbarTitleClicked()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var page = new SelectRegistrationTypePage(ViewModel.Template?.TypeID, RegistrationType.Checklist, ViewModel.Location, RegistrationSentCallback)
                { ParentPage = this, ConfirmBeforeSelection = ViewModel.IsChanged };

                Navigation.PushPopupAsyncFixed(page);
            });
        }

        void SetupToolbarItems()
		{
			var toolbarItems = GetToolbarItems();

			SetToolbarItems(toolbarItems);
		}

		/// <summary>
		/// Replaces the whole item list of EditView. The scroll check must follow GetEditItems,
		/// because building hold point items is what sets AutoScrollToEntry and
		/// CurrentHoldPointHeaderEntryUID.
		/// </summary>
		void SetupFormViewItems()
		{
			EditView.Items = GetEditItems();

			if (AutoScrollToEntry)
			{
				AutoScrollToEntry = false;
				ScrollToHoldPointEntry();
			}
		}

		/// <summary>
		/// Runs on every appearance, including returns from the item, signature, drawing and task
		/// pages. Once the view model is ready, entries are resynced with model data those pages
		/// may have changed, then recovery data is saved.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

            if(ViewModel.IsReady)
            {
                UpdateItems();
                ViewModel.SaveRecoveryData(false);
            }
		}

		/// <summary>
		/// Returning true stops the platform from popping the page. CancelHandler decides whether
		/// to close, save or stay.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			CancelHandler();
			return true;
		}

		/// <summary>
		/// Only StatusBar is disposed here, and the null-conditional call allows it to be absent.
		/// </summary>
		public override void DisposePage()
		{
			StatusBar?.Dispose();
		}

		public override string ToString()
		{
			return string.Format("{0} ID={1} IdentificationField={2} Template={3}", base.ToString(), ViewModel.Checklist?.ID, ViewModel.IdentificationField, ViewModel.Template?.Name);
		}

		/// <summary>
		/// Toolbar rules: iOS always gets a close button first, and before readiness nothing else
		/// is added. Ordinary checklists get Save. Hold-point checklists get buttons only when the
		/// current hold point is editable: a secondary Save changes, a primary send button, and for
		/// approval hold points an extra Return button.
		/// </summary>
		List<ExtendedToolbarItem> GetToolbarItems()
		{
			var toolbarItems = new List<ExtendedToolbarItem>();

			if (Device.RuntimePlatform == Device.iOS)
			{
				var closeButton = ToolbarExtensions.CreateCloseButton(new ClickCommand(CancelHandler), true);

				toolbarItems.Add(closeButton);
			}

			if (!ViewModel.IsReady)
				return toolbarItems;

			var saveToolbarItem = new ExtendedToolbarItem()
			{
				Text = L.T("Save"),
				Order = ToolbarItemOrder.Primary,
				Priority = 1,
				Command = ViewModel.SaveCommand
			};
			// Save is enabled or disabled through a binding to SaveEnabled on the toolbar item's
			// binding context. The Return button below uses the same binding.
			saveToolbarItem.SetBinding(ExtendedToolbarItem.IsEnabledProperty, "SaveEnabled");

			if (ViewModel.IsHoldPointsChecklist)
			{
				if (ViewModel.CanEditHoldPoint(ViewModel.CurrentHoldPoint?.ID))
				{
					var saveChangesButton = new ExtendedToolbarItem()
					{
						Text = L.T("Save changes"),
						Order = ToolbarItemOrder.Secondary,
						Command = new ClickCommand(ViewModel.SaveChanges)
					};

					toolbarItems.Add(saveChangesButton);

					saveToolbarItem.IconImageSource = "Send.png";
					saveToolbarItem.Text = ViewModel.HoldPointAction == HoldPointActionEnum.Complete ? L.T("Complete") : L.T("Forward");

					toolbarItems.Add(saveToolbarItem);

					if (ViewModel.CurrentHoldPoint.IsApproval)
					{
						var returnToolbarItem = new ExtendedToolbarItem()
						{
							Text = L.T("Return"),
							Order = ToolbarItemOrder.Primary,
							Priority = CalbedexUtil.OnPlatform(1, 0),
							IconImageSource = "ReturnArrow.png",
							Command = new ClickCommand(ReturnHoldPointButton_Clicked),
						};

						returnToolbarItem.SetBinding(ExtendedToolbarItem.IsEnabledProperty, "SaveEnabled");

						saveToolbarItem.Text = ViewModel.HoldPointAction == HoldPointActionEnum.Complete ? L.T("Approve, complete") : L.T("Approve, forward");

						toolbarItems.Add(returnToolbarItem);
					}
				}
			}
			else
				toolbarItems.Add(saveToolbarItem);

			return toolbarItems;
		}

		/// <summary>
		/// A form with no changes, or a hold point the user cannot edit, closes at once and clears
		/// recovery data. Otherwise an action sheet offers three choices. Cancel or dismissing
		/// leaves the page open and keeps recovery data. Discard pops the page and then clears.
		/// Save calls SaveChanges and clears recovery data without popping the page here.
		/// </summary>
		async void CancelHandler()
		{
			// A hold point checklist whose current hold point is not editable never prompts, even
			// if IsChanged is true.
			var checklistItemsReadonly = ViewModel.IsHoldPointsChecklist && !ViewModel.CanEditHoldPoint(ViewModel.CurrentHoldPoint?.ID);

			if (!ViewModel.IsChanged || checklistItemsReadonly)
			{
				ChecklistDataRecovery.Clear();
				await Navigation.PopModalAsyncFixed(true);
				return;
			}

			var result = await DisplayActionSheetFixed(L.T("Do you want to save the changes?"), L.T("Cancel"), L.T("Discard changes"), L.T("Save changes"));

			// The choice is recognised by comparing its text with the same L.T results used to
			// build the sheet.
			if (result == L.T("Discard changes"))
			{
				await Navigation.PopModalAsyncFixed(true);
				ChecklistDataRecovery.Clear();
			}
			else if (result == L.T("Save changes"))
			{
				ViewModel.SaveChanges();
				ChecklistDataRecovery.Clear();
			}
		}

		/// <summary>
		/// Non-hold-point layout is one untitled section. It holds the Location entry, header
		/// entries, body entries, a spacer and a Completed toggle bound to Closed. MainSectionUID
		/// points at this section so dynamic instances are inserted into it.
		/// </summary>
		List<FormSection> GetEditItems()
		{
			if (ViewModel.IsHoldPointsChecklist)
				return GetHoldPointEditItems();

			var formItems = new List<FormSection>();

			var headerSection = new FormSection { Title = "" };
			headerSection.Children = new List<FormEntry>
			{
				new NavigateMultiLineFormEntry(ViewModel, nameof(ViewModel.LocationTextFormatted), nameof(ViewModel.ShowLocation),
					nameof(ViewModel.LocationRequired))
				{
					Label = L.T("Location"),
					Clicked = Drawing_Clicked
				}
			};

			var headerSectionList = headerSection;
			MainSectionUID = headerSectionList.UID;

			var (headerItems, bodyItems) = ViewModel.Template.GetItems();

			headerSectionList.Children.AddRange(GetHeaderEntries(headerItems, true));
			headerSectionList.Children.AddRange(GetBodyEntries(bodyItems, true));
			headerSectionList.Children.Add(GetSectionSpacer());
			headerSectionList.Children.Add(new BoolFormEntry(ViewModel, nameof(ViewModel.Closed))
				{ Label = L.T("Completed (singular)", "Completed") });

			formItems.Add(headerSectionList);

			return formItems;
		}
		/// <summary>
		/// Flattens the body items and emits one entry per item. Right after every Dynamic item,
		/// the entries of its existing instances follow. A leading spacer is added only when
		/// requested, items exist and the first item is not a Heading. Visibility is applied before
		/// the list is returned.
		/// </summary>
		List<FormEntry> GetBodyEntries(List<APP_ChecklistTemplateItem> bodyItems, bool addSectionSpacer)
		{
			var L = new List<FormEntry>();
			var flattened = bodyItems.Flatten().ToList();

			// An empty list gives null here, so startsWithHeading is false. The Any check below
			// then keeps the spacer away from an empty list.
			var startsWithHeading = flattened.FirstOrDefault()?.ValueType == TemplateValueTypeEnum.Heading;

			if (addSectionSpacer && !startsWithHeading && flattened.Any())
				L.Add(GetSectionSpacer());

			for (int i = 0; i < flattened.Count; i++)
			{
				var templateItem = flattened[i];
				var checklistItem = ViewModel.GetValueItem(templateItem);
				L.Add(GetChecklistFormEntry(templateItem, checklistItem));

				if (templateItem.ValueType == TemplateValueTypeEnum.Dynamic)
				{
					var index = i + 1;
					// The spacer after a dynamic block is wanted only when a non-heading item
					// follows. For example, [Dynamic, Text] gives a spacer before Text, while
					// [Dynamic, Heading] or a Dynamic item at the end gives none.
					var hasNextNonHeading = index < flattened.Count && flattened[index].ValueType != TemplateValueTypeEnum.Heading;
					L.AddRange(GetDynamicInstanceEntries(templateItem, hasNextNonHeading));
				}
			}
			// Visibility is set on the new entries before EditView shows them. If anything
			// changed, ShowVisibleItemsOnly also calls NotifyItemsChanged on EditView.
			ShowVisibleItemsOnly(L);
			return L;
		}
		/// <summary>
		/// Chooses the entry kind from the item's ValueType. Every result gets a UID built from the
		/// template item and the checklist item's DynamicInstanceID, and is registered in
		/// EntryTemplateDictionary. checklistItem must therefore be non-null for every type,
		/// including headings.
		/// </summary>
		FormEntry GetChecklistFormEntry(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			FormEntry entry;

			switch (templateItem.ValueType)
			{
				case TemplateValueTypeEnum.Heading:
					entry = GetHeadingEntry(templateItem);
					break;
				case TemplateValueTypeEnum.Subheading:
					entry = GetSubHeadingEntry(templateItem);
					break;
				case TemplateValueTypeEnum.Signature:
					entry = GetSignatureEntry(templateItem, checklistItem);
					break;
				case TemplateValueTypeEnum.BIMProperty:
					entry = GetBimPropertyEntry(templateItem, checklistItem);
					break;
				case TemplateValueTypeEnum.WorkDescription:
					entry = GetHeaderWorkDescription(templateItem, checklistItem);
					break;
				case TemplateValueTypeEnum.Dynamic:
					entry = GetDynamicMainEntry(templateItem);
					break;
				case TemplateValueTypeEnum.SafetyIndex:
					entry = GetChecklistItemEntry(templateItem, checklistItem);
					// A SafetyIndex item is built like a normal item, so it has data and a UID,
					// but it starts hidden.
					entry.Visible = false;
					break;
				case TemplateValueTypeEnum.Calculation:
					entry = GetCalculationEntry(templateItem, checklistItem);
					break;
				default:
					entry = GetChecklistItemEntry(templateItem, checklistItem);
					break;
			}

			entry.UID = GetFormEntryUID(templateItem, checklistItem.DynamicInstanceID);
			// Indexer assignment rather than Add, so rebuilding an entry with the same UID
			// replaces the old mapping instead of throwing.
			EntryTemplateDictionary[entry.UID] = new ChecklistDisplayItem(templateItem, checklistItem);
			return entry;
		}
		/// <summary>
		/// Same leading-spacer rule as GetBodyEntries, but header items are neither flattened nor
		/// expanded into dynamic instances, and no visibility pass runs.
		/// </summary>
		List<FormEntry> GetHeaderEntries(List<APP_ChecklistTemplateItem> headerItems, bool addSectionSpacer)
		{
			var L = new List<FormEntry>();

			var startsWithHeading = headerItems.FirstOrDefault()?.ValueType == TemplateValueTypeEnum.Heading;

			if (addSectionSpacer && !startsWithHeading && headerItems.Any())
				L.Add(GetSectionSpacer());

			foreach (var templateItem in headerItems)
			{
				var checklistItem = ViewModel.GetValueItem(templateItem);
				var entry = GetChecklistFormEntry(templateItem, checklistItem);
				L.Add(entry);
			}
			return L;
		}

		HeadingEntry GetSectionSpacer()
		{
			return new HeadingEntry();
		}

		/// <summary>
		/// The spacer carries the dynamic item's key so DeleteDynamicInstanceEntries can find and
		/// remove it when the last instance is deleted.
		/// </summary>
		DynamicSpacerEntry GetDynamicSpacerEntry(string templateItemKey)
		{
			return new DynamicSpacerEntry
			{
				DynamicTemplateItemKey = templateItemKey
			};
		}

		/// <summary>
		/// The info button appears only when the item has a non-blank Description. Tapping it shows
		/// the description and the first description file, if any.
		/// </summary>
		HeadingEntry GetHeadingEntry(APP_ChecklistTemplateItem templateItem)
		{
			return new HeadingEntry
			{
				Value = templateItem.Name,
				ButtonClick = () => HeadingInfoClicked(templateItem),
				ShowInfoButton = !string.IsNullOrWhiteSpace(templateItem.Description)
			};
		}
		HeadingEntry GetSubHeadingEntry(APP_ChecklistTemplateItem templateItem)
		{
			return new HeadingEntry
			{
				Value = templateItem.Name,
				ButtonClick = () => HeadingInfoClicked(templateItem),
				ShowInfoButton = !string.IsNullOrWhiteSpace(templateItem.Description),
				IsSubHeading = true
			};
		}
		/// <summary>
		/// Heading for one dynamic instance, numbered from 1. Its UID combines the template key and
		/// the instance ID, which is how deletion and renumbering find it again. The heading's
		/// button deletes the instance and is read-only when the item cannot be edited.
		/// </summary>
		HeadingEntry GetDynamicHeadingEntry(APP_ChecklistTemplateItem templateItem, string dynamicInstanceID, int instanceNumber)
		{
			var name = ChecklistUtilities.GetDynamicInstanceName(templateItem.Name, instanceNumber);

			return new HeadingEntry
			{
				UID = GetFormEntryUID(templateItem, dynamicInstanceID),
				Value = name,
				ButtonClick = () => DeleteDynamicInstanceEntries(templateItem, dynamicInstanceID, name),
				IsDynamicInstanceHeader = true,
				IsReadOnly = !ViewModel.CanEditItem(templateItem)
			};
		}
		/// <summary>
		/// Tagged with the dynamic item's key so deletion can remove it together with the spacer
		/// once no instance remains.
		/// </summary>
		DynamicAddButtonEntry GetDynamicAddButtonEntry(APP_ChecklistTemplateItem templateItem)
		{
			return new DynamicAddButtonEntry
			{
				DynamicTemplateItemKey = templateItem.Key,
				Value = string.Format(L.T("Add '{0}'"), templateItem.Name),
				Clicked = () => AddNewDynamicInstanceEntries(templateItem),
				TextColor = CalbedexUtil.CalbedexGreenColor
			};
		}
		/// <summary>
		/// The main entry of a dynamic item. When it cannot be edited, it has no Add accessory and
		/// a null Clicked, so nothing can be added from it.
		/// </summary>
		DynamicEntry GetDynamicMainEntry(APP_ChecklistTemplateItem templateItem)
		{
			var readOnly = !ViewModel.CanEditItem(templateItem);

			return new DynamicEntry
			{
				DynamicTemplateItemKey = templateItem.Key,
				Label = templateItem.Name,
				CellAccessory = readOnly ? AccessoryType.None : AccessoryType.Add,
				Clicked = readOnly ? null : new Action(() => AddNewDynamicInstanceEntries(templateItem)),
				IsReadOnly = readOnly
			};
		}

		void HeadingInfoClicked(APP_ChecklistTemplateItem templateItem)
		{
			FieldUtilities.ShowHelpTextAndDocumentPage(this, templateItem.DescriptionFiles?.FirstOrDefault(), templateItem.Description);
		}

		/// <summary>
		/// Builds the standard item entry. Image-required is dropped for items inside dynamic
		/// instances unless AllowDynamicItemAttachments is set. Weather dates are capped at the
		/// current time, while other types have no maximum. Every callback captures this template
		/// and checklist item, and the handlers look the value item up again by instance ID.
		/// </summary>
		RegistrationItemFormEntry GetChecklistItemEntry(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			RegistrationItemFormEntry entry = new RegistrationItemFormEntry
			{
				Label = templateItem.Name,
				Value = GetChecklistItemData(templateItem, checklistItem),
				IsRequired = ViewModel.GetIsRequired(templateItem),
				IsImageRequired = ViewModel.GetIsImageRequired(templateItem) && (string.IsNullOrEmpty(checklistItem.DynamicInstanceID) || ChecklistUtilities.AllowDynamicItemAttachments),
				GetMaximumDate = () => templateItem.ValueType != TemplateValueTypeEnum.Weather ? null : (DateTime?)DateTime.Now,
				IsReadOnly = !ViewModel.CanEditItem(templateItem)
			};

			entry.Clicked = () => ChecklistItem_Clicked(templateItem, checklistItem);
            entry.InfoClicked = () => ChecklistItem_InfoClicked(templateItem, checklistItem);
			// The lambdas capture the entry variable itself, so handlers write to the same object
			// that was added to the form.
			entry.TextValueChanged = v => ChecklistItem_TextChanged(entry, templateItem, checklistItem, v);
			entry.SegmentedControlValueChanged = v => ChecklistItem_SegmentedValueChanged(entry, templateItem, checklistItem, v);
			entry.ListButtonClicked = () => ChecklistItem_DataValueClicked(entry, templateItem, checklistItem);
			entry.DateChanged = (date) => ChecklistItem_DateChanged(entry, date, templateItem, checklistItem);
			entry.RedGreenCounterValueChanged = (v) => ChecklistItem_CounterValueChanged(entry, v, templateItem, checklistItem);

			return entry;
		}
		/// <summary>
		/// Produces everything an item cell displays. It is used both when entries are built and by
		/// UpdateItems to detect changes. A null Tasks collection counts as having no tasks, while
		/// ChecklistPhotos is read without a null check. Only Body items can navigate, and
		/// ListOptions is an empty list when no segmented control can be shown.
		/// </summary>
		RegistrationItemData GetChecklistItemData(APP_ChecklistTemplateItem templateItem, PostChecklistItem valueItem)
		{
			string displayValue = ChecklistUtilities.GetDisplayValue(templateItem, valueItem);

			RegistrationItemData value = new RegistrationItemData
			{
				CanNavigate = templateItem.Type == TemplateItemTypeEnum.Body,
                HasComment = !string.IsNullOrWhiteSpace(valueItem?.Comment),
                HasTask = ViewModel.Tasks?.HasAnyChecklistTasks(templateItem.Key, valueItem?.DynamicInstanceID) ?? false,
				HasPhoto = ViewModel.ChecklistPhotos.HasAnyChecklistPhotos(templateItem.Key, valueItem?.DynamicInstanceID),
				HasDocumentAttachment = ViewModel.ChecklistPhotos.HasAnyAttachedDocuments(templateItem.Key, valueItem?.DynamicInstanceID),
                HasHelpTextOrDocument = templateItem.HasHelpTextOrDocument(),
				Value = displayValue,
				DateValue = ChecklistUtilities.GetDateValue(templateItem, valueItem),
				Type = templateItem.ValueType.ToCellValueType(),
				ListOptions = ChecklistUtilities.CanShowSegmentedControl(templateItem) ? ChecklistUtilities.GetSegmentedControlOptions(templateItem) : new List<SegmentedControlOption>(),
				CounterValue = ChecklistUtilities.GetCounterValue(templateItem, valueItem),
			};

			return value;
		}

		/// <summary>
		/// Runs the task attachment flow without being awaited by its callers. A null result means
		/// the flow was refused or cancelled and nothing changes. Otherwise the task is added to
		/// the view model and the item is marked changed.
		/// </summary>
		async void AddAttachmentClicked(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			var result = await AddTaskAttachment(templateItem, checklistItem);
			if (result == null)
				return;

			ViewModel.Tasks.Add(result);
			checklistItem.IsChanged = true;
		}

        /// <summary>
        /// Does nothing for items without help text or a document.
        /// </summary>
        void ChecklistItem_InfoClicked(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
        {
            if (!templateItem.HasHelpTextOrDocument())
                return;

            HeadingInfoClicked(templateItem);
        }

        /// <summary>
        /// Opens the item detail page. It shares the view model's checklist, template, tasks and
        /// photos, passes CanEditItem as a delegate and AddTaskAttachment as the way to attach
        /// tasks. The location and Popped handlers are removed in ChecklistItemPage_OnPopped, and
        /// OnAppearing refreshes this form when the page returns.
        /// </summary>
        void ChecklistItem_Clicked(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
        {
            var page = new ChecklistItemPage(
                new ChecklistItemViewModel(new ChecklistDisplayItem(templateItem, checklistItem),
                ViewModel.Checklist, ViewModel.Template, ViewModel.Tasks, ViewModel.ChecklistPhotos,
                ViewModel.ScreenCaptureLocation, ViewModel.IsNew, ViewModel.InOutbox, ViewModel.Location, ViewModel.CanEditItem),
                AddTaskAttachment);

            page.LocationScreenCaptured += ChecklistItemPage_OnLocationScreenCaptured;
            page.Popped += ChecklistItemPage_OnPopped;

            Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// sender must be a ChecklistItemPage; otherwise the as-casts give null and the unsubscribe
        /// calls throw.
        /// </summary>
        void ChecklistItemPage_OnPopped (object sender, EventArgs e)
        {
            (sender as ChecklistItemPage).LocationScreenCaptured -= ChecklistItemPage_OnLocationScreenCaptured;
            (sender as ChecklistItemPage).Popped -= ChecklistItemPage_OnPopped;
        }

        void ChecklistItemPage_OnLocationScreenCaptured(object sender, BimSelection screenCaptureLocation)
		{
			ViewModel.ScreenCaptureLocation = screenCaptureLocation;
		}

		/// <summary>
		/// Picking the option already shown, compared by ID, does nothing. Otherwise the entry
		/// stores the option's ID while the view model receives the option's Data. RGY items go
		/// through UpdateItem and other types through UpdateSingleSelectionListValue. Dependent
		/// conditional items are then re-evaluated.
		/// </summary>
		void ChecklistItem_SegmentedValueChanged(RegistrationItemFormEntry Entry, APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem, SegmentedControlOption selectedOption)
		{
			if (string.Equals(selectedOption?.ID, Entry.Value.Value))
				return;

			var valueItem = ViewModel.GetValueItem(templateItem, checklistItem.DynamicInstanceID);
			string newValue = selectedOption?.Data;

			Entry.Value.Value = selectedOption?.ID;

			if (templateItem.SafetyCategoryID != null)
			{
				// For items with a safety category, a Red or Yellow option starts the task
				// attachment flow. Any other colour, or a null option, does not.
				if (ColorRGYUtilities.DataStringToColor(selectedOption?.Data) == ColorRGY.Red ||
				    ColorRGYUtilities.DataStringToColor(selectedOption?.Data) == ColorRGY.Yellow)
				{
					// Not awaited, so the value update below happens before the task page is
					// answered.
					AddAttachmentClicked(templateItem, checklistItem);
				}
			}

			if (templateItem.ValueType == TemplateValueTypeEnum.RGY)
				ViewModel.UpdateItem(ViewModel.GetValueItem(templateItem, checklistItem.DynamicInstanceID), newValue);
			else
				ViewModel.UpdateSingleSelectionListValue(valueItem, newValue);

			ShowTemplateConditionalItems(templateItem);
		}

		/// <summary>
		/// The counter value is compared with the red count stored before this change. With a
		/// stored Red of 2, a new red count of 3 starts the task flow for safety items, while 2 or
		/// less does not. A missing stored count counts as 0, so any red value above zero triggers
		/// it.
		/// </summary>
		void ChecklistItem_CounterValueChanged(RegistrationItemFormEntry entry, RedGreenCounterValue counterValues, APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			entry.Value.CounterValue = counterValues;

			var maxRedCount = ViewModel.GetValueItem(templateItem, checklistItem.DynamicInstanceID).SafetyCountValue?.Red ?? 0;

			if (counterValues.RedCountValue > maxRedCount)
			{
				if (templateItem.SafetyCategoryID != null)
				{
					AddAttachmentClicked(templateItem, checklistItem);
				}
			}

			// Stored after the comparison above, so the next change compares against this value.
			ViewModel.UpdateItem(ViewModel.GetValueItem(templateItem, checklistItem.DynamicInstanceID), counterValues);
		}

		/// <summary>
		/// The text and its completion flag go to the value item. Only Integer and Float items
		/// recalculate every calculation entry, since calculations are fed by numbers.
		/// </summary>
		void ChecklistItem_TextChanged(RegistrationItemFormEntry entry, APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem, RegistrationItemTextData e)
		{
			ViewModel.UpdateItem(ViewModel.GetValueItem(templateItem, checklistItem.DynamicInstanceID), e.NewTextValue, e.TextIsCompleted);

			if (templateItem.ValueType == TemplateValueTypeEnum.Integer || templateItem.ValueType == TemplateValueTypeEnum.Float)
				UpdateCalculations();
		}

		/// <summary>
		/// Opens the list picker. List and MultiSelectList options keep their option order, and
		/// other types are sorted alphabetically. Multi-select shows an accept button and listens
		/// to ItemsSelected, single-select listens to ItemSelected. Each handler removes all three
		/// subscriptions before acting, so the page keeps no reference back to this entry and later
		/// events are ignored.
		/// </summary>
		void ChecklistItem_DataValueClicked(RegistrationItemFormEntry entry, APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			var valueItem = ViewModel.GetValueItem(templateItem, checklistItem.DynamicInstanceID);
			List<ListItem> items = ChecklistUtilities.GetListItems(templateItem, valueItem);
			SortType sortType = templateItem.ValueType == TemplateValueTypeEnum.List || templateItem.ValueType == TemplateValueTypeEnum.MultiSelectList ? SortType.OptionsList : SortType.Alphabetically;

			var page = new SelectItemPopupPage(templateItem.Name, items, new SelectItemPopupPage.Configuration{ OrderBy = sortType, ShowCancelButton = true, ShowAcceptButton = templateItem.IsMultiSelect() });

			// Declared as null first so each lambda below can unsubscribe itself and the others.
			EventHandler<Common.Controls.ListItem> itemSelectedHandler = null;
			EventHandler<List<ListItem>> itemsSelectedHandler = null;

			EventHandler cancelled = null;
			cancelled = new EventHandler((o, e) =>
			{
                page.ItemsSelected -= itemsSelectedHandler;
				page.ItemSelected -= itemSelectedHandler;
				page.Cancelled -= cancelled;
			});

            itemSelectedHandler = new EventHandler<ListItem>((o, item) =>
            {
                page.ItemsSelected -= itemsSelectedHandler;
                page.ItemSelected -= itemSelectedHandler;
                page.Cancelled -= cancelled;

                List_ItemSelected(entry, item, valueItem, templateItem);
            });

            itemsSelectedHandler = new EventHandler<List<ListItem>>((o, item) =>
            {
                page.ItemsSelected -= itemsSelectedHandler;
                page.ItemSelected -= itemSelectedHandler;
                page.Cancelled -= cancelled;

                List_ItemsSelected(entry, item, valueItem, templateItem);
            });

            if (templateItem.IsMultiSelect())
			    page.ItemsSelected += itemsSelectedHandler;
            else
                page.ItemSelected += itemSelectedHandler;

			page.Cancelled += cancelled;

            Navigation.PushPopupAsyncFixed(page);
		}

		/// <summary>
		/// After the value item is updated, the entry's text is rebuilt from the checklist item so
		/// the new date is shown in its formatted form.
		/// </summary>
		void ChecklistItem_DateChanged(RegistrationItemFormEntry entry, DateTime? date, APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			ViewModel.UpdateItem(ViewModel.GetValueItem(templateItem, checklistItem.DynamicInstanceID), templateItem.ValueType, date);
			entry.UpdateDisplayValue(ChecklistUtilities.GetDisplayValue(templateItem, checklistItem));
		}

		/// <summary>
		/// Pops the picker before updating. A null item stores a null MatchName. The display value
		/// is recomputed from the value item that was just updated, and conditional items are then
		/// re-evaluated.
		/// </summary>
		void List_ItemSelected(RegistrationItemFormEntry entry, ListItem item, PostChecklistItem checklistItem, APP_ChecklistTemplateItem templateItem)
		{
            Navigation.PopPopupAsyncFixed(true);

			ViewModel.UpdateSingleSelectionListValue(checklistItem, item?.MatchName);
			entry.UpdateDisplayValue(ChecklistUtilities.GetDisplayValue(templateItem, checklistItem));

			ShowTemplateConditionalItems(templateItem);
		}

        /// <summary>
        /// Stores the MatchName of every chosen item, or null when the list itself is null, then
        /// refreshes the display and conditional items the same way as a single choice.
        /// </summary>
        void List_ItemsSelected(RegistrationItemFormEntry entry, List<ListItem> items, PostChecklistItem checklistItem, APP_ChecklistTemplateItem templateItem)
        {
            Navigation.PopPopupAsyncFixed(true);

            ViewModel.UpdateItem(checklistItem, items?.Select(x => x.MatchName).ToList());
            entry.UpdateDisplayValue(ChecklistUtilities.GetDisplayValue(templateItem, checklistItem));

            ShowTemplateConditionalItems(templateItem);
        }

        /// <summary>
        /// The location is fixed once a planned ID or an Asset2DID exists, and the alert is shown
        /// without waiting. Otherwise the drawing page opens in view or select mode according to
        /// IsLocationReadOnly. Both subscriptions are removed again in DrawingPage_OnPopped.
        /// </summary>
        async void Drawing_Clicked()
		{
			if (ViewModel.PlannedID != null || ViewModel.Location?.Asset2DID != null)
			{
				DisplayAlert(L.T("Location cannot be changed"), L.T("The location of this planned checklist has already been specified."), L.T("OK"));
				return;
			}

			var mode = ViewModel.IsLocationReadOnly ? Mode.ViewLocation : Mode.SelectLocation;

			var page = new DrawingPage(ViewModel.GetSelectLocation(), mode, !ViewModel.IsLocationReadOnly, true);
			page.LocationSelected += DrawingPage_OnLocationSelected;
			page.Popped += DrawingPage_OnPopped;

			await Navigation.PushAsyncFixed(page);
		}

		void DrawingPage_OnPopped(object sender, EventArgs e)
		{
			var page = (DrawingPage)sender;
			page.LocationSelected -= DrawingPage_OnLocationSelected;
			page.Popped -= DrawingPage_OnPopped;
		}

		/// <summary>
		/// Stores the new location and recomputes the stored value of every editable BIM property
		/// item known to EntryTemplateDictionary. The visible BIMPropertyEntry values are synced
		/// later by UpdateItems when this page reappears.
		/// </summary>
		void DrawingPage_OnLocationSelected(object sender, BimSelection selection)
		{
			ViewModel.Location = selection;
            foreach(var item in EntryTemplateDictionary.Where(x => x.Value.TemplateItem.ValueType == TemplateValueTypeEnum.BIMProperty).Select(x => x.Value))
            {
                if (ViewModel.CanEditItem(item.TemplateItem))
                    item.ChecklistItem.Value = ComposeChecklistViewModel.GetBIMPropertyValue(selection, item.TemplateItem);
            }

			Navigation.PopAsyncFixed(true);
		}

		/// <summary>
		/// The work description is shown as a navigate entry, and tapping it opens a picker of work
		/// descriptions.
		/// </summary>
		FormEntry GetHeaderWorkDescription(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			var workDescription = ChecklistUtilities.GetDisplayValue(templateItem, checklistItem);

			var entry = new NavigateFormEntry(templateItem.Name, workDescription) { IsRequired = ViewModel.GetIsRequired(templateItem) };

			entry.Clicked = () => WorkDescription_Clicked(entry, templateItem, checklistItem);

			return entry;
		}

		/// <summary>
		/// Same self-removing handler pattern as the list picker, with only single selection and
		/// cancel.
		/// </summary>
		void WorkDescription_Clicked(NavigateFormEntry entry, APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			List<ListItem> items = ChecklistUtilities.GetWorkDescriptionItems(checklistItem);

			var page = new SelectItemPopupPage(templateItem.Name, items, new SelectItemPopupPage.Configuration { ShowCancelButton = true });

            EventHandler<ListItem> itemSelectedHandler = null;
            EventHandler cancelled = null;

            cancelled = new EventHandler((o, e) =>
            {
                page.ItemSelected -= itemSelectedHandler;
                page.Cancelled -= cancelled;
            });

            itemSelectedHandler = new EventHandler<ListItem>((o, item) =>
            {
                page.ItemSelected -= itemSelectedHandler;
                page.Cancelled -= cancelled;

                WorkDescription_ItemSelected(entry, item, checklistItem);
            });

            page.Cancelled += cancelled;
			page.ItemSelected += itemSelectedHandler;

			Navigation.PushPopupAsyncFixed(page);
		}

		/// <summary>
		/// Stores the chosen item's ID as a string and shows its Name; item must be non-null here.
		/// </summary>
		void WorkDescription_ItemSelected(NavigateFormEntry entry, ListItem item, PostChecklistItem checklistItem)
		{
            Navigation.PopPopupAsyncFixed(true);

			ViewModel.UpdateItem(checklistItem, item.ID.ToString());

            entry.Value = item.Name;
		}

		/// <summary>
		/// Clicked on the row opens the item detail page, while SignatureClicked opens the
		/// signature editor. The editor shows the locally edited image when one exists, otherwise
		/// the stored Value, and it is read-only when the entry is.
		/// </summary>
		SignatureEntry GetSignatureEntry(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			return new SignatureEntry
			{
				Label = templateItem.Name,
				IsRequired = ViewModel.GetIsRequired(templateItem),
				IsReadOnly = !ViewModel.CanEditItem(templateItem),
				Value = GetSignatureData(templateItem, checklistItem),
				Clicked = (entry) => ChecklistItem_Clicked(templateItem, checklistItem),
				SignatureClicked = (entry) =>
				{
					var localSignatureEditImage = entry.Value.Data?.EditedImagePath;
					var valueItem = ViewModel.GetValueItem(templateItem, checklistItem.DynamicInstanceID);
					var remoteSignatureImage = string.IsNullOrWhiteSpace(localSignatureEditImage) ? valueItem.Value : localSignatureEditImage;

					var page = SignaturePage.GetSignaturePage(entry.Value.Name, remoteSignatureImage, entry.IsReadOnly,
															  r => Signature_Saved(entry, r, valueItem),
															  () => SignaturePage.PopSignaturePage(Navigation));

					SignaturePage.PushSignaturePage(Navigation, page);
				}
			};
		}

		/// <summary>
		/// The saved file takes the value item's Guid when that is non-blank, otherwise it keeps
		/// its own. The cast requires result.Data to be a DocumentFile at runtime. The name is
		/// always copied, but the entry's data is replaced only when the signature itself changed;
		/// the display is then forced to redraw and the editor popped.
		/// </summary>
		void Signature_Saved(SignatureEntry entry, SignaturePage.SaveResult result, PostChecklistItem valueItem)
		{
			PhotoFile photoFile = result.Data;
			((DocumentFile)photoFile).Guid = string.IsNullOrWhiteSpace(valueItem.Guid) ? ((DocumentFile)photoFile).Guid : valueItem.Guid;

			ViewModel.UpdateSignature(valueItem, result.Name, photoFile);

			entry.Value.Name = result.Name;
			entry.Value.Data = result.SignatureChanged ? result.Data : entry.Value.Data;
			entry.ForceUpdateDisplay();

			SignaturePage.PopSignaturePage(Navigation);
		}

		/// <summary>
		/// The signer's name is kept in the item's Comment and the image location in its Value,
		/// passed through HTTPSify.
		/// </summary>
		SignatureData GetSignatureData(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			var value = new SignatureData
			{
				Name = checklistItem.Comment,
				RemoteFile = checklistItem.Value.HTTPSify(),
			};

			return value;
		}

		bool UpdateConditionalItems()
		{
			return ShowVisibleItemsOnly(EditViewFormEntries);
		}

		/// <summary>
		/// Only entries registered in EntryTemplateDictionary as Body items are touched. Each is
		/// visible exactly when the template key taken from its UID is in VisibleBodyItems. The
		/// visibility handler of EditView is paused during the loop and re-enabled afterwards, and
		/// NotifyItemsChanged runs once only if something changed. The return value tells callers
		/// whether it did.
		/// </summary>
		bool ShowVisibleItemsOnly(List<FormEntry> entries)
		{
			EditView.IsVisibleChangedHandlerEnabled = false;

			var entriesChanged = false;
			var visibleBodyItemKeys = ViewModel.VisibleBodyItems.ToLookup(x => x.TemplateItem.Key);

			foreach (FormEntry entry in entries)
			{
				if (EntryTemplateDictionary.TryGetValue(entry.UID, out ChecklistDisplayItem item)
					&& item.TemplateItem.Type == TemplateItemTypeEnum.Body)
				{
					string key = ChecklistUtilities.ExtractKeyFromChecklistItemUniqueID(entry.UID);
					var newVisible = visibleBodyItemKeys.Contains(key);

					if (newVisible != entry.Visible)
					{
						entriesChanged = true;
						entry.Visible = newVisible;
					}
				}
			}

			EditView.IsVisibleChangedHandlerEnabled = true;

			if (entriesChanged)
				EditView.NotifyItemsChanged();

			return entriesChanged;
		}

		/// <summary>
		/// Re-evaluates visibility only when Children is non-null and every child is Conditional.
		/// An empty Children list also passes, because All is true for an empty sequence, while a
		/// null list returns at once.
		/// </summary>
		void ShowTemplateConditionalItems(APP_ChecklistTemplateItem templateItem)
		{
			if (!(templateItem.Children?.All(x => x.ValueType == TemplateValueTypeEnum.Conditional) ?? false))
				return;

			UpdateConditionalItems();
		}

		/// <summary>
		/// For each existing instance, in order, this adds a numbered heading and one entry per
		/// child template bound to that instance's value item. The add button (when editable) and
		/// the optional spacer follow only if at least one instance exists. With none, the main
		/// entry's Add accessory is the only way to add one.
		/// </summary>
		List<FormEntry> GetDynamicInstanceEntries(APP_ChecklistTemplateItem templateItem, bool addInstanceSpacer)
		{
			var entries = new List<FormEntry>();
			var checklistItems = ViewModel.Checklist.GetDynamicInstanceChecklistItems(templateItem.Key);

			for (int d = 0; d < checklistItems.Count; d++)
			{
				var checklistItem = checklistItems[d];

				entries.Add(GetDynamicHeadingEntry(templateItem, checklistItem.DynamicInstanceID, d + 1));

				foreach (var childTemplate in templateItem.Children)
				{
					var childChecklistItem = ViewModel.GetValueItem(childTemplate, checklistItem.DynamicInstanceID);
					var childEntry = GetChecklistFormEntry(childTemplate, childChecklistItem);

					entries.Add(childEntry);
				}
			}

			if (checklistItems.Any())
			{
				if (ViewModel.CanEditItem(templateItem))
					entries.Add(GetDynamicAddButtonEntry(templateItem));

				if (addInstanceSpacer)
					entries.Add(GetDynamicSpacerEntry(templateItem.Key));
			}

			return entries;
		}

		/// <summary>
		/// Confirms deletion with a message that depends on tasks and on attachments not already
		/// deleted; with neither the message is null. It removes the instance's heading and child
		/// entries, updates the checklist items, renumbers the remaining headings, drops the add
		/// button and spacer when none remain, removes the instance's photos, and saves recovery
		/// data.
		/// </summary>
		async void DeleteDynamicInstanceEntries(APP_ChecklistTemplateItem templateItem, string dynamicInstanceID, string dynamicInstanceName)
		{
			var hasAttachments = ViewModel.ChecklistPhotos.Any(img => img.DynamicInstanceID == dynamicInstanceID && !img.DocumentFile.IsDeletedChecklistAttachment());
			var hasTasks = ViewModel.Tasks.Any(task => task.DynamicInstanceID == dynamicInstanceID);
			var message = hasTasks && hasAttachments ? L.T("All attachments will be deleted and the association between the attached tasks and the checklist will be lost.") :
				hasTasks ? L.T("The association between the attached tasks and the checklist will be lost.") :
				hasAttachments ? L.T("All attachments will be deleted.")
				: null;

			var deleteResult = await DisplayAlert(string.Format(L.T("Are you sure you want to delete '{0}'?"), dynamicInstanceName),
				message, L.T("Delete"), L.T("Cancel"));

			if (!deleteResult)
				return;

			// The list holds the UIDs of the instance heading first, then each of its child
			// entries.
			var controlIDsToRemove = templateItem.Children.Select(t => GetFormEntryUID(t, dynamicInstanceID)).ToList();
			controlIDsToRemove.Insert(0, GetFormEntryUID(templateItem, dynamicInstanceID));

			controlIDsToRemove.ForEach(uid => EditView.RemoveEntry(uid));

			var wasExistingDynamicInstance = ViewModel.ExistingDynamicInstances.Any(x => x.DynamicInstanceID == dynamicInstanceID);

			// ToList takes a snapshot so the items can be flagged after the query.
			var existingChecklistItems = ViewModel.Checklist.Items.Where(x => x.DynamicInstanceID == dynamicInstanceID).ToList();

			// An instance listed in ExistingDynamicInstances is kept and flagged as deleted and
			// changed, so the deletion is part of the saved data. An instance created on this page
			// is simply removed from Items.
			if (wasExistingDynamicInstance)
			{
				// Change markered and changed entities
				existingChecklistItems.ForEach(item =>
				{
					item.IsDeletedDynamicInstance = true;
					item.IsChanged = true;
				});
			}
			else
			{
				// Delete entities
				ViewModel.Checklist.Items.RemoveAll(x => x.DynamicInstanceID == dynamicInstanceID);
			}

			// Renumbers, in the returned order, the instances the checklist still reports for this
			// key. Each needs a heading in the form, since First throws otherwise. For example,
			// instances A, B and C numbered 1, 2 and 3 become A as 1 and C as 2 once B is deleted.
			var checklistItems = ViewModel.Checklist.GetDynamicInstanceChecklistItems(templateItem.Key);

			for (int d = 0; d < checklistItems.Count; d++)
			{
				var checklistItem = checklistItems[d];
				var dynamicHeadingEntryUID = GetFormEntryUID(templateItem, checklistItem.DynamicInstanceID);
				var dynamicHeadingEntry = (HeadingEntry)EditViewFormEntries.First(x => x.UID == dynamicHeadingEntryUID);

				dynamicHeadingEntry.Value = ChecklistUtilities.GetDynamicInstanceName(templateItem.Name, d + 1);
			}

			if (!checklistItems.Any())
			{
				// EditViewFormEntries is a fresh list, so removing entries from EditView while
				// walking it does not change the sequence being enumerated.
				EditViewFormEntries
					.Where(x => (x as DynamicSpacerEntry)?.DynamicTemplateItemKey == templateItem.Key
					|| (x as DynamicAddButtonEntry)?.DynamicTemplateItemKey == templateItem.Key)
					.ForEach(x => EditView.RemoveEntry(x.UID));
			}

			ViewModel.ChecklistPhotos.RemoveAll(img => img.DynamicInstanceID == dynamicInstanceID);
			EditView.NotifyItemsChanged();
			ViewModel.SaveRecoveryData();
		}

		/// <summary>
		/// Adds a new instance item whose Value is its own generated instance ID and which is
		/// marked changed. It builds a heading and child entries, then inserts them after the
		/// previous instance's last child, or after the main dynamic entry when this is the first
		/// instance. For a first instance it also adds the add button and a spacer, because
		/// GetDynamicInstanceEntries created none.
		/// </summary>
		void AddNewDynamicInstanceEntries(APP_ChecklistTemplateItem templateItem)
		{
			// Read before the new item is added, so Count is the number of earlier instances. With
			// 2 existing instances the new heading is numbered 3.
			var checklistItems = ViewModel.Checklist.GetDynamicInstanceChecklistItems(templateItem.Key);

			string dynamicInstanceID = ChecklistUtilities.GenerateDynamicInstanceID();

			var newChecklistItem = new PostChecklistItem
			{
				ID = 0,
				Key = templateItem.Key,
				DataType = 2,
				DataTypeEnum = ChecklistItemDataTypeEnum.Body,
				DynamicInstanceID = dynamicInstanceID,
				Value = dynamicInstanceID,
				Data = null,
				Comment = null,
				IsChanged = true
			};

			ViewModel.Checklist.Items.Add(newChecklistItem);

			var entries = new List<FormEntry>{
				GetDynamicHeadingEntry(templateItem, newChecklistItem.DynamicInstanceID, checklistItems.Count + 1)
			};

			foreach (var childTemplate in templateItem.Children)
			{
				var childChecklistItem = ViewModel.GetValueItem(childTemplate, newChecklistItem.DynamicInstanceID);
				var childEntry = GetChecklistFormEntry(childTemplate, childChecklistItem);

				entries.Add(childEntry);
			}
			var formEntries = this.EditViewFormEntries;
			// The main dynamic entry's UID is built with a null instance ID. If it is not found,
			// index is -1 and the entries go to position 0.
			var index = formEntries.FindIndex(x => x.UID == GetFormEntryUID(templateItem, null));

			var previousChecklistItem = checklistItems.LastOrDefault();

			if (previousChecklistItem != null)
			{
				// Requires at least one child template; Last throws otherwise. If that entry is
				// not in the form, the insertion point stays after the main entry.
				var previousEntryUID = GetFormEntryUID(templateItem.Children.Last(), previousChecklistItem.DynamicInstanceID);
				var prevIndex = formEntries.FindIndex(x => x.UID == previousEntryUID);

				if (prevIndex != -1)
					index = prevIndex;
			}
			else
			{
				if (ViewModel.CanEditItem(templateItem))
					entries.Add(GetDynamicAddButtonEntry(templateItem));

				var nextIndex = index + 1;
				// For a first instance, the spacer is added only when the entry after the main
				// dynamic entry exists and is not a heading.
				var hasNextNonHeading = nextIndex < formEntries.Count && !(formEntries[nextIndex] is HeadingEntry);

				if (hasNextNonHeading)
					entries.Add(GetDynamicSpacerEntry(templateItem.Key));
			}

			// index comes from the list flattened over all sections. It matches a position in
			// MainSectionUID's section because both builders return exactly one section.
			EditView.AddEntries(MainSectionUID, entries, index + 1);
			EditView.NotifyItemsChanged();
			ViewModel.SaveRecoveryData();
		}

		/// <summary>
		/// The value derived from the current location overwrites the stored value only when it is
		/// non-blank. A blank result keeps whatever was stored, and the entry shows the stored
		/// value.
		/// </summary>
		FormEntry GetBimPropertyEntry(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			var value = ComposeChecklistViewModel.GetBIMPropertyValue(ViewModel.Location, templateItem);

			if (!string.IsNullOrWhiteSpace(value))
				checklistItem.Value = value;

			return new BIMPropertyEntry
			{
				Label = templateItem.Name,
				Value = checklistItem.Value,
				CellAccessory = AccessoryType.None,
				Orientation = NavigateFormEntry.CellOrientation.FormEntry,
				IsReadOnly = !ViewModel.CanEditItem(templateItem)
			};
		}

		/// <summary>
		/// Hold point layout: the default hold point is the master. Body items are split into the
		/// master list and per-sub-hold-point lists. One section then holds the Work package entry,
		/// the master block (heading, optional return message, location, header and master body
		/// entries), and each sub hold point's heading, optional return message and body entries.
		/// </summary>
		List<FormSection> GetHoldPointEditItems()
		{
			if (!ViewModel.ShowInfoText)
			{
				EditView.Header = null;
				EditView.HeaderTemplate = null;
			}

			// Requires exactly one usable default hold point; First throws when none is marked
			// IsDefault.
			var currentHoldPoint = ViewModel.Template.HoldPoints.First(x => x.IsDefault);
			var subHoldPoints = ViewModel.Template.HoldPoints.Where(x => !x.IsDefault).ToDictionary(x => x.ID);

			var (headerItems, bodyItems) = ViewModel.Template.GetItems();

			var masterList = new List<APP_ChecklistTemplateItem>();
			// OrderedDictionary keeps insertion order, so sub hold point blocks appear in the
			// order of their first body item, not by ID.
			var holdpointLookup = new OrderedDictionary(subHoldPoints.Count);

			foreach (var item in bodyItems)
			{
				if (item.HoldPointID == currentHoldPoint.ID)
					masterList.Add(item);
				else
				{
					// A non-master item needs a HoldPointID that belongs to a non-default hold
					// point. A null ID throws on Value, and an unknown one throws
					// KeyNotFoundException.
					var holdpoint = subHoldPoints[item.HoldPointID.Value];
					// The non-generic OrderedDictionary indexer returns null for a missing key, so
					// the first item of each hold point starts a new list.
					var subEntries = holdpointLookup[holdpoint] as List<APP_ChecklistTemplateItem> ?? new List<APP_ChecklistTemplateItem>();
					subEntries.Add(item);

					holdpointLookup[holdpoint] = subEntries;
				}
			}

			var resultSections = new List<FormEntry>();

			// MasterList
			resultSections.Add(GetHoldPointHeadingEntry(currentHoldPoint));

			if (ViewModel.HasHoldPointReturnMessage(currentHoldPoint.ID))
			{
				var returnEntry = GetHoldPointReturnEntry(ViewModel.CurrentHoldPointReturnDescription, ViewModel.CurrentHoldPointReturnBy);
				resultSections.Add(returnEntry);
			}

			resultSections.Add(new NavigateMultiLineFormEntry(ViewModel, nameof(ViewModel.LocationTextFormatted), nameof(ViewModel.ShowLocation),
				nameof(ViewModel.LocationRequired))
			{
				Label = L.T("Location"),
				Clicked = Drawing_Clicked,
				IsReadOnly = !ViewModel.CanEditHoldPoint(currentHoldPoint.ID)
			});
			resultSections.AddRange(GetHeaderEntries(headerItems, false));
			resultSections.AddRange(GetBodyEntries(masterList, false));

			var copyControls = new FormSection { Title = "", Children = new List<FormEntry>() };

			// The work package can be chosen only while the checklist is new. Afterwards the entry
			// is read-only, has no accessory and cannot be tapped.
			copyControls.Children.Add(new NavigateFormEntry(ViewModel, nameof(ViewModel.HoldPointsWorkPackageName), null, null)
			{
				Label = L.T("Work package"),
				Clicked = ViewModel.IsNew
					? (Action)SelectWorkPackage_Clicked
					: null,
				IsRequired = ViewModel.IsNew,
				IsReadOnly = !ViewModel.IsNew,
				CellAccessory = ViewModel.IsNew
					? AccessoryType.Disclosure
					: AccessoryType.None
			});

			copyControls.Children.AddRange(resultSections);

			// Subholdpoints
			foreach (DictionaryEntry entry in holdpointLookup)
			{
				var holdpoint = (APP_ChecklistHoldPoint)entry.Key;
				var items = (List<APP_ChecklistTemplateItem>)entry.Value;

				var subHeadingEntry = GetHoldPointHeadingEntry(holdpoint);

				// Only the sub hold point equal to CurrentHoldPoint records its heading UID and
				// decides, through editability, whether the page scrolls to it after the build.
				if (holdpoint == ViewModel.CurrentHoldPoint)
				{
					CurrentHoldPointHeaderEntryUID = subHeadingEntry.UID;
					AutoScrollToEntry = ViewModel.CanEditHoldPoint(holdpoint.ID);
				}

				copyControls.Children.Add(subHeadingEntry);

				if (ViewModel.HasHoldPointReturnMessage(holdpoint.ID))
				{
					// Every hold point that has a return message shows the view model's current
					// return description and the name of whoever returned it.
					var returnEntry = GetHoldPointReturnEntry(ViewModel.CurrentHoldPointReturnDescription, ViewModel.CurrentHoldPointReturnBy);
					copyControls.Children.Add(returnEntry);
				}

				var subEntries = GetBodyEntries(items, false);

				copyControls.Children.AddRange(subEntries);
			}

			MainSectionUID = copyControls.UID;

			var sections = new List<FormSection> { copyControls };

			return sections;
		}
		/// <summary>
		/// Icon rule: hold points with a higher ID than the current one get a circle, all others a
		/// checkmark. The current hold point gets an arrow with a lighter tint while the checklist
		/// is not closed. For example, with current ID 5, hold point 3 gets a checkmark, 7 a
		/// circle, and 5 an arrow. With no current hold point the comparison is false, giving
		/// checkmarks.
		/// </summary>
		HeadingEntry GetHoldPointHeadingEntry(APP_ChecklistHoldPoint holdpoint)
		{
			var readOnly = !ViewModel.CanEditHoldPoint(holdpoint.ID);

			var hasComeBack = holdpoint == ViewModel.CurrentHoldPoint;

			var statusIcon = ViewModel.CurrentHoldPoint?.ID < holdpoint.ID ? "CircleSmall.png" : "CheckmarkSmall.png";
			var iconTintColor = Color.DarkGray;

			if (!ViewModel.Closed && hasComeBack)
			{
				statusIcon = "ArrowRightSmall.png";
				iconTintColor = Color.Gray;
			}

			return new HeadingEntry
			{
				Value = holdpoint.Name,
				StatusIcon = statusIcon,
				StatusIconTintColor = iconTintColor,
				IsReadOnly = readOnly,
			};
		}
		/// <summary>
		/// The description and the returner are separated by a blank line.
		/// </summary>
		HeadingEntry GetHoldPointReturnEntry(string description, string returnedBy)
		{
			return new HeadingEntry
			{
				Value = $"{description}\n\n{returnedBy}",
				IsHoldPointReturnDescription = true
			};
		}

		/// <summary>
		/// Lists the hold point roles for this checklist type where the role is a supervisor role
		/// and the user holds it. The role matching HoldPointCurrentRoleID is checked. Both
		/// handlers are removed when the popup is popped.
		/// </summary>
		void SelectWorkPackage_Clicked()
		{
			var items = ((Caching.ProjectCache.Instance.ChecklistConfiguration.HoldPointRoles.Where(x =>
				x.ChecklistTypeID == ViewModel.Template.TypeID
				&& x.IsSuperVisorRole
				&& x.IsUserOnRole)
				.Select(x => new ListItem
				{
					Name = x.WorkPackageName,
					Data = x,
					Checked = ViewModel.Checklist.HoldPointCurrentRoleID == x.RoleID
				})).ToList());


			var page = new SelectItemPopupPage(L.T("Select work package"), items);

			page.ItemSelected += WorkPackagePage_ItemSelected;
			page.Popped += WorkPackagePage_Popped;

			Navigation.PushPopupAsyncFixed(page);
		}
		void WorkPackagePage_Popped(object sender, EventArgs e)
		{
			var page = (SelectItemPopupPage)sender;

			page.ItemSelected -= WorkPackagePage_ItemSelected;
			page.Popped -= WorkPackagePage_Popped;
		}
		void WorkPackagePage_ItemSelected(object sender, ListItem item)
		{
			// item.Data holds the role object set when the list was built, so the cast recovers
			// it.
			var role = (APP_ChecklistHoldPointRole)item.Data;

			ViewModel.CurrentHoldPointRole = role;

			Navigation.PopPopupAsyncFixed(true);
		}

		/// <summary>
		/// Returning discards edits, so changes must be confirmed first. The editor is prefilled
		/// with any existing return description, and its three handlers are removed when it is
		/// popped.
		/// </summary>
		async void ReturnHoldPointButton_Clicked()
		{
			if (ViewModel.IsChanged)
			{
				var returnAnyway = await DisplayAlert(L.T(""), L.T("Any changes in the current hold point will be lost upon returning."), L.T("Discard changes and return"), L.T("Cancel"));
				if (!returnAnyway)
					return;
			}

			var editorPopup = new TextEditorPopup(
				L.T("Return message"),
				ViewModel.Checklist?.HoldPointReturnDescription,
				null,
				L.T("Send"),
				L.T("Cancel"),
				Keyboard.Text
			);

			editorPopup.AcceptClicked += ReturnDescriptionEditorPopup_AcceptClicked;
			editorPopup.CancelClicked += ReturnDescriptionEditorPopup_CancelClicked;
			editorPopup.Popped += ReturnDescriptionEditorPopup_Popped;

			await Navigation.PushPopupAsyncFixed(editorPopup);
		}

        void ReturnDescriptionEditorPopup_Popped(object sender, EventArgs e)
		{
			var page = (TextEditorPopup)sender;

			page.AcceptClicked -= ReturnDescriptionEditorPopup_AcceptClicked;
			page.CancelClicked -= ReturnDescriptionEditorPopup_CancelClicked;
			page.Popped -= ReturnDescriptionEditorPopup_Popped;
		}
		

		async void ReturnDescriptionEditorPopup_CancelClicked(object sender, EventArgs e)
		{
			await Navigation.PopPopupAsyncFixed(true);
		}
		/// <summary>
		/// Pops the editor before acting. Blank text offers a retry, which restarts the whole
		/// return flow, including the discard prompt if changes remain. Otherwise the action
		/// becomes Return, the description is stored and the view model saves.
		/// </summary>
		async void ReturnDescriptionEditorPopup_AcceptClicked(object sender, string text)
		{
			await Navigation.PopPopupAsyncFixed(true);

			if (string.IsNullOrWhiteSpace(text))
			{
				var retry = await DisplayAlert(L.T("Return message cannot be empty."), null, L.T("Try again"), L.T("Cancel"));
				if (retry)
					ReturnHoldPointButton_Clicked();
				return;
			}

			ViewModel.HoldPointAction = HoldPointActionEnum.Return;
			ViewModel.Checklist.HoldPointReturnDescription = text;
			ViewModel.Save();
		}

		/// <summary>
		/// Starts from the stored value. UpdateCalculation later replaces it with a value computed
		/// from CalculationExpression.
		/// </summary>
		FormEntry GetCalculationEntry(APP_ChecklistTemplateItem templateItem, PostChecklistItem valueItem)
		{
			return new CalculationEntry
			{
				Label = templateItem.Name,
				Value = valueItem.Value,
				CellAccessory = AccessoryType.None,
				Orientation = NavigateFormEntry.CellOrientation.FormEntry,
				CalculationExpression = templateItem.CalculationExpression
			};
		}

		void UpdateCalculations()
		{
			foreach (var entry in EditViewFormEntries)
			{
				if (entry is CalculationEntry calculationEntry)
					UpdateCalculation(calculationEntry);
			}
		}

		/// <summary>
		/// Computes the value through the view model, shows it, and writes it to the item found
		/// through EntryTemplateDictionary.
		/// </summary>
		void UpdateCalculation(CalculationEntry calculationEntry)
		{
			var value = ViewModel.GetCalculationValue(calculationEntry);

			calculationEntry.Value = value;

			var checklistDisplayItem = EntryTemplateDictionary[calculationEntry.UID];

			ViewModel.UpdateItem(checklistDisplayItem.ChecklistItem, value, false);
		}

		/// <summary>
		/// Resyncs every entry with the model. Item, signature and BIM entries are replaced only
		/// when their freshly built data differs, while calculations are always recomputed.
		/// Visibility is then re-evaluated. RefreshLayout runs only when values changed and
		/// visibility did not, because a visibility change has already called NotifyItemsChanged.
		/// </summary>
		void UpdateItems()
		{
			var hasChanges = false;
			var entries = EditView.Items.SelectMany(x => x.Children).ToList();

			foreach (var entry in entries)
			{
				if (entry is RegistrationItemFormEntry regEntry)
				{
					var item = EntryTemplateDictionary[regEntry.UID];
					var newValues = GetChecklistItemData(item.TemplateItem, item.ChecklistItem);

					if (!regEntry.Value.HasSameValues(newValues))
					{
						regEntry.Value = newValues;
						hasChanges = true;
					}
				}
				else if (entry is SignatureEntry sigEntry)
				{
					var item = EntryTemplateDictionary[sigEntry.UID];
					var newValues = GetSignatureData(item.TemplateItem, item.ChecklistItem);

					if (!sigEntry.Value.HasSameValues(newValues))
					{
						sigEntry.Value = newValues;
						hasChanges = true;
					}
				}
				else if (entry is BIMPropertyEntry bimEntry)
				{
					var item = EntryTemplateDictionary[bimEntry.UID];

					if (bimEntry.Value != item.ChecklistItem.Value)
					{
						bimEntry.Value = item.ChecklistItem.Value;
						hasChanges = true;
					}
				}
				else if (entry is CalculationEntry calcEntry)
				{
					UpdateCalculation(calcEntry);
				}
			}

			var visibilityChanged = UpdateConditionalItems();

			// This will update the info on the entry (like photo, task, etc);
			if (hasChanges && !visibilityChanged)
				EditView.RefreshLayout();
		}

		/// <summary>
		/// Unsubscribes first so it runs at most once. The UI work is posted to the main thread
		/// because Ready can be raised from any thread.
		/// </summary>
		void ViewModel_Ready(object sender, EventArgs e)
		{
			ViewModel.Ready -= ViewModel_Ready;

			Device.BeginInvokeOnMainThread(() =>
			{
				SetupToolbarItems();
				SetupFormViewItems();
			});
		}

		/// <summary>
		/// One-shot: it unsubscribes, pops the modal page and reports the result. The mode defaults
		/// to Form. When the control plan can create registrations, the mode, plan type and plan ID
		/// come from the plan; the Value call requires the plan type to map to a registration mode.
		/// </summary>
		void ViewModel_Saved(object sender, EventArgs e)
		{
			ViewModel.Saved -= ViewModel_Saved;

			Navigation.PopModalAsyncFixed(true);

            var result = new RegistrationSentResult { Mode = RegistrationMode.Form, Type = RegistrationType.Checklist, Selection = ViewModel.Location, TypeID = ViewModel.Template.TypeID };

            if (ViewModel.ControlPlan?.CanCreateRegistrations ?? false)
            {
                result.Mode = ControlPlanUtilities.ControlPlanTypeToRegistrationMode(ViewModel.ControlPlan.PlanType).Value;
                result.PlanType = (ControlPlanTypeEnum?)ViewModel.ControlPlan.PlanType;
                result.ControlPlanID = ViewModel.ControlPlan.ID;
            }

            RegistrationSentCallback?.Invoke(result);
		}

		/// <summary>
		/// For hold point checklists, a tap scrolls straight to the current hold point. Otherwise
		/// it opens the control plan item details, so ControlPlanItem must be set.
		/// </summary>
		void InfoText_OnTapped(object sender, MR.Gestures.TapEventArgs e)
		{
			if (ViewModel.IsHoldPointsChecklist)
			{
				ScrollToHoldPointEntry(false);
				return;
			}

			var details = new ControlPlanItemDetails(ViewModel.ControlPlanItem.ID);
			Navigation.PushPopupAsyncFixed(details);
		}

		/// <summary>
		/// Every UID is built in this one place, so the UIDs used for lookup match those assigned
		/// when entries were created.
		/// </summary>
		string GetFormEntryUID(APP_ChecklistTemplateItem template, string dynamicInstanceID)
		{
			return ChecklistUtilities.GetChecklistItemUniqueID(template, dynamicInstanceID);
		}

		/// <summary>
		/// The UID is copied before the optional 300 ms wait, so a change to the field during the
		/// wait does not alter the target. The tap handler passes false to scroll immediately.
		/// </summary>
		async void ScrollToHoldPointEntry(bool delayed = true)
		{
			if (string.IsNullOrWhiteSpace(CurrentHoldPointHeaderEntryUID))
				return;

			var entryUID = CurrentHoldPointHeaderEntryUID;

			if (delayed)
				await Task.Delay(300);

			EditView.ScrollTo(entryUID);
		}

		/// <summary>
		/// Returns null when tasks are refused (test plans, or repeating fields while dynamic item
		/// tasks are off) or when the user declines to save. An existing checklist goes straight to
		/// task composition. A new one is quick-saved and marked as no longer new first.
		/// </summary>
		async Task<ViewChecklistTask> AddTaskAttachment(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			if (ViewModel.IsTestPlan)
			{
				await DisplayAlert(L.T("Tasks cannot be added to this checklist"), L.T("Checklists on test plans cannot have tasks attached."), L.T("OK"));
				return null;
			}

			if (!string.IsNullOrWhiteSpace(checklistItem?.DynamicInstanceID) && !ChecklistUtilities.AllowDynamicItemTasks)
			{
				await DisplayAlert(L.T("You cannot add tasks to a repetition field"), null, L.T("OK"));
				return null;
			}

			if (!ViewModel.IsNew)
				return await BeginComposeTask(templateItem, checklistItem);

			var saveChecklist = await DisplayAlert(L.T("Do you want to save the checklist?"),
				L.T("The checklist needs to be saved before you can attach a task."), L.T("Save and continue"), L.T("Cancel"));

			if (!saveChecklist)
				return null;

			ViewModel.QuickSave();
			ViewModel.IsNew = false;

			return await BeginComposeTask(templateItem, checklistItem);
		}

		/// <summary>
		/// Opens the task compose page prefilled with the checklist, item key, instance and
		/// template. Safety checklists also fix the title, the safety category and the type, which
		/// falls back to 0 when no safety issue template exists. The method waits until the page's
		/// callback completes the result, or until a later call completes this one with null.
		/// </summary>
		async Task<ViewChecklistTask> BeginComposeTask(APP_ChecklistTemplateItem templateItem, PostChecklistItem checklistItem)
		{
			// Any caller still waiting on an older task page receives null here instead of waiting
			// forever.
			AddTaskAttachmentCompletionSource?.TrySetResult(null);
			AddTaskAttachmentCompletionSource = new TaskCompletionSource<ViewChecklistTask>();

			var task = TaskUtilities.CreateTask();
			task.ChecklistID = ViewModel.Checklist.ID;
			task.ChecklistGuid = ViewModel.Checklist.Guid;
			task.ChecklistDataClassItemID = checklistItem.Key;
			task.ChecklistDataClassItemIDDynamicInstanceID = checklistItem.DynamicInstanceID;
			task.ChecklistTemplateID = ViewModel.Template.ID;

			int? safetyCategory = null;
			bool allowChangeRegistrationType = true;

			if (ViewModel.Template.IsSafetyChecklist)
			{
				task.Title = templateItem.Name;
				safetyCategory = templateItem.SafetyCategoryID;
				allowChangeRegistrationType = false;
				task.TypeID = Caching.ProjectCache.Instance.TaskConfiguration.GetTemplates().FirstOrDefault(x => x.IsSafetyIssue)?.TypeID ?? 0;
			}

			// The location is passed on except when it is a View location without screenshot
			// bytes. For example, a View selection with CubeViewScreenshotBytes null is passed as
			// null.
			var location = ViewModel.Location?.LocationType == LocationType.View && ViewModel.Location?.CubeViewScreenshotBytes == null ? null : ViewModel.Location;

			var page = new ComposeTaskPage(task, location, allowChangeRegistrationType, predefinedSafetyCategoryID: safetyCategory);

			page.RegistrationSentCallback = registrationSentResult =>
			{
				// The callback clears itself first, so only the first sent registration produces
				// an attachment.
				page.RegistrationSentCallback = null;

				var result = new ViewChecklistTask
				{
					ChecklistID = ViewModel.Checklist.ID,
					IdentificationField = registrationSentResult.Prefix,
					Key = templateItem.Key,
					DynamicInstanceID = checklistItem.DynamicInstanceID,
					FillColor = 16777215
				};

				checklistItem.IsChanged = true;
				AddTaskAttachmentCompletionSource.TrySetResult(result);
			};


			await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page), true, false);

			// Pushing the modal finishes before the task is composed. This await is what waits for
			// the callback.
			var attachment = await AddTaskAttachmentCompletionSource.Task;

			return attachment;
		}
	}
}
