/*
 * Builds the edit form for a single checklist item from its view model: the value entry,
 * signature, photos and comment, then a tasks section and a help-text section, each shown or
 * hidden by view-model flags. SetupUI rebuilds the whole form on construction and on each
 * ItemChanged, first clearing the callbacks on the old entries. The value entry's callbacks write
 * new values into the view model. For safety-category items, they also start the caller-supplied
 * AddTaskAttachment function when the red count rises or a red or yellow option is chosen. Lists
 * open as popup pickers, signatures in a signature page, and extra attachments through drawing
 * screenshots or the file store.
 */
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Field.Controls.Form;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Field.ModuleFileStore.Views;
using Field.ModuleFileStore.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Views;
using Common.Views.Popups;
using Field.Models;

namespace Field.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ChecklistItemPage : ExtendedContentPage
  {
    public event EventHandler<BimSelection> LocationScreenCaptured;

    private ChecklistItemViewModel ViewModel;
    /// <summary>
    /// Supplied by whoever creates the page; it is given the template item and its value, and a
    /// null result means no task is added.
    /// </summary>
    private Func<APP_ChecklistTemplateItem, PostChecklistItem, Task<ViewChecklistTask>> AddTaskAttachment;

    public ChecklistItemPage(ChecklistItemViewModel viewModel, Func<APP_ChecklistTemplateItem, PostChecklistItem, Task<ViewChecklistTask>> addTaskAttachment)
    {
      AddTaskAttachment = addTaskAttachment;

      // wire up the ViewModel
      ViewModel = viewModel;
      // The binding context is set before InitializeComponent, so the XAML bindings resolve
      // against the view model as soon as they are created.
      BindingContext = ViewModel;

      InitializeComponent();

      // Each ItemChanged rebuilds the full form through SetupUI.
      ViewModel.ItemChanged += ViewModel_ItemChanged;

      SetupUI();
    }

    private void ViewModel_ItemChanged(object sender, EventArgs e)
    {
      SetupUI();
    }

    private void SetupUI()
    {
      // Make sure existing entries are disposed correctly
      DisposeExistingItems();
      EditView.Items = GetCells();
    }

    private List<FormSection> GetCells()
    {
      // Sections are built in the order item entries, tasks, help text. The photo entry asks
      // CanAddPhoto each time. It allows repetition items to take photos only when dynamic item
      // attachments are allowed, and otherwise gives the message to show.
      List<FormSection> sections = new List<FormSection>();

      // Checklist item
      sections.Add(new FormSection
      {
        Children = new List<FormEntry>
        {
          GetChecklistItemEntry(),
          new SignatureEntry(ViewModel, nameof(ViewModel.SignatureData), "")
          {
            Label = ViewModel.ItemTitle,
            CanNavigate = false,
            Clicked = SignatureClicked,
            SignatureClicked = SignatureClicked,
            IsReadOnly = ViewModel.IsReadOnly,
            Visible = ViewModel.ShowSignature,
          },
          new PhotoFormEntry(this, ViewModel, nameof(ViewModel.DocumentAttachments), FieldUtilities.GetPhotoFormActions())
          {
            IsReadOnly = ViewModel.IsReadOnly,
            Visible = ViewModel.ShowPhotos,
            IsRequired = ViewModel.ShowImageRequiredAsterisk,
            AdditionalChoiceClicked = AdditionalChoiceClicked,
            CanAddPhoto = () => (!ViewModel.IsDynamicItem || ChecklistUtilities.AllowDynamicItemAttachments, L.T("You cannot add photos to a repetition field")),
            SecondaryLabel = L.T("Attach file"),
            SecondaryIcon = "Attachment.png"
          },
          new TextMultiLineFormEntry(ViewModel, nameof(ViewModel.Comment), "")
          {
            Label = L.T("Comment"),
            MinimumLines = 2,
            MaximumLength = 1000,
            IsReadOnly = ViewModel.IsReadOnly,
            Visible = ViewModel.ShowComment,
            TextCompleted = (entry) => { ViewModel.SaveRecoveryData(false); }
          }
        }
      });

      // Tasks
      sections.Add(new FormSection
      {
        Title = L.T("Tasks"),
        Visible = ViewModel.ShowTasks,
        Children = new List<FormEntry>
        {
          new TaskAttachmentEntry(ViewModel, nameof(ViewModel.TaskAttachments), "")
          {
            // Adding a task here uses the same AddAttachment_Tapped path that safety-category
            // value changes start.
            Label = L.T("Add task"),
            AddTaskAttachment = AddAttachment_Tapped,
            AttachmentClicked = Attachment_Tapped
          }
        }
      });

      // Help text
      sections.Add(new FormSection
      {
        Title = L.T("Help text"),
        Children = new List<FormEntry>
        {
          new ButtonFormEntry(ViewModel, nameof(ViewModel.DescriptionFileName), "")
          {
            // The help file name appears as a plain green button that opens the file through
            // OpenPdf.
            CellAccessory = AccessoryType.NONE,
            Clicked = OpenPdf,
            TextColor = CalbedexUtil.CalbedexGreenColor,
            Visible = ViewModel.ShowDescriptionFile
          },
          new HelpTextViewEntry(ViewModel, nameof(ViewModel.HelpText), "")
          {
            Visible = ViewModel.ShowHelpText
          }
        }
      });
      return sections;
    }

    private RegistrationItemFormEntry GetChecklistItemEntry()
    {
      APP_ChecklistTemplateItem checklistTemplateItem = ViewModel.TemplateItem;
      PostChecklistItem valueItem = ViewModel.ChecklistItem;

      // The entry is required only when editable, so read-only items never show as missing a
      // value. GetMaximumDate caps Weather dates at the current time and leaves other types
      // unbounded.
      var checklistItemEntry = new RegistrationItemFormEntry
      {
        Label = checklistTemplateItem.Name,
        Value = ViewModel.GetChecklistItemData(checklistTemplateItem, valueItem),
        IsRequired = !ViewModel.IsReadOnly && checklistTemplateItem.IsRequired,
        GetMaximumDate = () => checklistTemplateItem.ValueType == TemplateValueTypeEnum.Weather ? DateTime.Now as DateTime? : null,
        Visible = ViewModel.ShowChecklistItemEntry,
        IsReadOnly = ViewModel.IsReadOnly,
      };

      // Each handler captures the entry so it can refresh that entry's display.
      // DisposeExistingItems sets them back to null before the form is rebuilt.
      checklistItemEntry.TextValueChanged = (v) => { ChecklistItem_TextChanged(checklistItemEntry, v); };
      checklistItemEntry.SegmentedControlValueChanged = (v) => { ChecklistItem_SegmentedValueChanged(checklistItemEntry, v); };
      checklistItemEntry.ListButtonClicked = () => { ChecklistItem_DataValueClicked(checklistItemEntry); };
      checklistItemEntry.DateChanged = (date) => { ChecklistItem_DateChanged(checklistItemEntry, date); };
      checklistItemEntry.RedGreenCounterValueChanged = (v) => { ChecklistItem_CounterValueChanged(checklistItemEntry, v); };

      return checklistItemEntry;
    }

    private void ChecklistItem_CounterValueChanged(RegistrationItemFormEntry entry, RedGreenCounterValue counterValue)
    {
      // The new count is stored on the entry's value as well as in the view model below.
      entry.Value.CounterValue = counterValue;

      // The old red count is read before the view model is updated, so a rise can be detected. For
      // example, going from 2 to 3 red on a safety-category item opens the add-task flow, while
      // going from 3 to 2 does not.
      var oldRed = ViewModel.RedGreenCounterValue.RedCountValue;
      if (counterValue.RedCountValue > oldRed)
      {
        if (ViewModel.TemplateItem.SafetyCategoryID != null)
        {
          AddAttachment_Tapped();
        }
      }
      // Add item to view model
      ViewModel.RedGreenCounterValue = counterValue;
    }

    private void ChecklistItem_DateChanged(RegistrationItemFormEntry entry, DateTime? date)
    {
      ViewModel.DateValue = date;
      entry.UpdateDisplayValue(ChecklistUtilities.GetDisplayValue(ViewModel.TemplateItem, ViewModel.ChecklistItem));
    }

    private void ChecklistItem_SegmentedValueChanged(RegistrationItemFormEntry entry, SegmentedControlOption selectedOption)
    {
      // Choosing the option already stored does nothing, and a null option matches a null stored
      // value.
      if (string.Equals(selectedOption?.ID, entry.Value.Value)) return;

      // The entry keeps the option ID, while the option's Data is what the view-model update below
      // receives.
      string data = selectedOption?.Data;
      // Add value to value item
      entry.Value.Value = selectedOption?.ID;

      if (ViewModel.TemplateItem.SafetyCategoryID != null)
      {
        // On a safety-category item, a red or yellow option starts the add-task flow before the
        // value reaches the view model.
        if (ColorRGYUtilities.DataStringToColor(selectedOption?.Data) == ColorRGY.Red ||
            ColorRGYUtilities.DataStringToColor(selectedOption?.Data) == ColorRGY.Yellow)
        {
          AddAttachment_Tapped();
        }
      }

      // RGY items go through the segmented-control update, and every other value type through the
      // single-selection update.
      if (ViewModel.TemplateItem.ValueType == TemplateValueTypeEnum.RGY)
        ViewModel.UpdateSegmentedControlValue(data);
      else
        ViewModel.UpdateSingleSelectionListValue(data);
    }

    private void ChecklistItem_TextChanged(RegistrationItemFormEntry entry, RegistrationItemTextData e)
    {
      // Add item to view model
      ViewModel.Value = e.NewTextValue;
      // Recovery data is saved only when typing is completed, not on every change.
      if (e.TextIsCompleted)
      {
        ViewModel.SaveRecoveryData(false);
      }
    }

    private void ChecklistItem_DataValueClicked(RegistrationItemFormEntry entry)
    {
      var valueItem = ViewModel.ChecklistItem;
      var templateItem = ViewModel.TemplateItem;

      // Work descriptions get their own item source; every other type builds list items from the
      // template and the current value.
      var listItemCollection = templateItem.ValueType == TemplateValueTypeEnum.WorkDescription ? ChecklistUtilities.GetWorkDescriptionItems(valueItem) : ChecklistUtilities.GetListItems(templateItem, valueItem);
      // List and multi-select list items keep their given order, and every other type is sorted by
      // name.
      SortType sortType = (templateItem.ValueType == TemplateValueTypeEnum.List || templateItem.ValueType == TemplateValueTypeEnum.MultiSelectList) ? SortType.NONE : SortType.NAME;

      // Display popup list
      var page = new Common.Views.Popups.SelectItemPopupPage(templateItem.Name, listItemCollection, new SelectItemPopupPage.Configuration
      {
        OrderBy = sortType,
        ShowCancelButton = true,
        ShowAcceptButton = templateItem.IsMultiSelect()
      });
      // The handlers start as null so each lambda can refer to all three. Whichever way the popup
      // ends, all of them are unsubscribed.
      EventHandler<List<ListItem>> itemsSelectedHandler = null;
      EventHandler<ListItem> itemSelectedHandler = null;
      EventHandler cancelled = null;
      cancelled = (o, e) =>
      {
        page.ItemsSelected -= itemsSelectedHandler;
        page.ItemSelected -= itemSelectedHandler;
        page.Cancelled -= cancelled;
      };
      itemSelectedHandler = (o, item) =>
      {
        page.ItemsSelected -= itemsSelectedHandler;
        page.ItemSelected -= itemSelectedHandler;
        page.Cancelled -= cancelled;

        List_ItemSelected(entry, item);
      };
      itemsSelectedHandler = (o, item) =>
      {
        page.ItemsSelected -= itemsSelectedHandler;
        page.ItemSelected -= itemSelectedHandler;
        page.Cancelled -= cancelled;

        List_ItemsSelected(entry, item);
      };
      // Only one selection event is subscribed, matching whether the popup shows an accept button
      // for multi-selection.
      if (templateItem.IsMultiSelect())
        page.ItemsSelected += itemsSelectedHandler;
      else
        page.ItemSelected += itemSelectedHandler;
      page.Cancelled += cancelled;

      Navigation.PushPopupAsyncFixed(page);
    }

    private void List_ItemSelected(RegistrationItemFormEntry entry, ListItem item)
    {
      // The popup is closed before the value is stored and the display refreshed.
      Navigation.PopPopupAsyncFixed();

      switch (ViewModel.TemplateItem.ValueType)
      {
        case TemplateValueTypeEnum.List:
        case TemplateValueTypeEnum.Person:
        case TemplateValueTypeEnum.Company:
          // List, person and company picks store the item's MatchName. For value types not listed,
          // only the display is refreshed.
          ViewModel.UpdateSingleSelectionListValue(item?.MatchName);
          break;
        case TemplateValueTypeEnum.WorkDescription:
          // A work description stores the picked item's ID as text.
          string id = item.ID.ToString();
          ViewModel.Value = id;
          break;
      }
      entry.UpdateDisplayValue(ChecklistUtilities.GetDisplayValue(ViewModel.TemplateItem, ViewModel.ChecklistItem));
    }

    private void List_ItemsSelected(RegistrationItemFormEntry entry, List<ListItem> items)
    {
      Navigation.PopPopupAsyncFixed();

      // A null list sets the selection values to null rather than to an empty list.
      ViewModel.ListSelectionValues = items?.Select(x => x.MatchName).ToList();
      entry.UpdateDisplayValue(ChecklistUtilities.GetDisplayValue(ViewModel.TemplateItem, ViewModel.ChecklistItem));
    }

    private void SignatureClicked(SignatureEntry entry)
    {
      // Use the temp saved image if exists (for recovery from crashes)
      string bestDrawingPath = entry.Value.Data?.EditedImagePath;
      PostChecklistItem valueItem = ViewModel.ChecklistItem;
      // A blank edited path falls back to the value stored on the checklist item.
      string signatureToEdit = String.IsNullOrWhiteSpace(bestDrawingPath) ?  valueItem.Value : bestDrawingPath;

      var signaturePage = SignaturePage.GetSignaturePage(
        entry.Value.Name,
        signatureToEdit,
        entry.IsReadOnly,
        (result) => Signature_Saved(entry, result, valueItem),
        () => { SignaturePage.PopSignaturePage(Navigation); } );

      SignaturePage.PushSignaturePage(Navigation, signaturePage);
    }

    private void Signature_Saved(SignatureEntry entry, SignaturePage.SaveResult result, PostChecklistItem valueItem)
    {
      // Keep Guid no matter what - but this does kind of make it pointless to be able to rename the signature...
      PhotoFile pf = result.Data;
      // A non-blank Guid on the checklist item replaces the one from the signature page; only a
      // blank one lets the new Guid stand.
      pf.Guid = String.IsNullOrWhiteSpace(valueItem.Guid) ? pf.Guid : valueItem.Guid;

      ViewModel.UpdateSignature(result);
      entry.Value.Name = result.Name;
      // The entry's data is replaced only when the signature itself changed, so a rename alone
      // keeps the old data.
      entry.Value.Data = result.SignatureChanged ? result.Data : entry.Value.Data;
      entry.ForceUpdateDisplay();
      // Force resize of edit view for button
      EditView.RefreshLayout();
      SignaturePage.PopSignaturePage(Navigation);
    }

    private void Attachment_Tapped(Field.Controls.Form.TaskAttachmentData taskAttachment)
    {
      // A zero TaskID only gets a prompt to update the checklist, and any other ID opens its
      // report.
      if (taskAttachment.TaskID == 0)
      {
        DisplayAlert(L.T("Update checklist"), L.T("info task sent update checklist", "The task has been sent to the server. Update the checklist to open the resulting report."), L.T("OK"));
        return;
      }

      // Open report details page
      Navigation.PushAsyncFixed(new ReportPage(new ReportViewModel(taskAttachment.TaskID)));
    }

    public async void AddAttachment_Tapped()
    {
      // On a null result the item is left unchanged. Otherwise the task is added and the item is
      // flagged as changed so it counts as edited.
      ViewChecklistTask newTask = await AddTaskAttachment(ViewModel.TemplateItem, ViewModel.ChecklistItem);
      if (newTask == null)
      {
        return;
      }
      ViewModel.AddTask(newTask);
      ViewModel.ChecklistItem.IsChanged = true;
    }

    private void OpenPdf()
    {
      var checklistItem = ViewModel.DescriptionFile;
      var page = Common.Views.PDFViewerPage.GetPage(checklistItem.GetFileUrl(), checklistItem.FileName);
      Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
    }

    private void AdditionalChoiceClicked(PhotoFormEntry photoFormEntry, ActionSheetItem s, Action<List<DocumentFile>> edit, Action<List<DocumentFile>> finish)
    {
      // The action-sheet item's Data holds the action type; types other than the two below do
      // nothing here.
      FieldUtilities.PhotoFormActionType data = (FieldUtilities.PhotoFormActionType)s.Data;
      if (data == FieldUtilities.PhotoFormActionType.AnnotateDrawing)
      {
        // Captured files go in through the entry's edit action. The captured location is kept on
        // the view model and passed to the next screenshot.
        RegistrationUtilities.TakeDrawingScreenshot(this, ViewModel.ScreenCaptureLocation, (List<DocumentFile> documentFiles, BimSelection location) =>
        {
          edit.Invoke(documentFiles);
          ViewModel.ScreenCaptureLocation = location;
        });
      }
      else if (data == FieldUtilities.PhotoFormActionType.ChooseFromFileStore)
      {
        // The picker starts from the current attachments and reports the result back through
        // finish.
        var page = FileStoreUtilities.GetFileStoreFilePickerPage(ViewModel.DocumentAttachments, finish);
        Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
      }
    }

    public override string ToString()
    {
      return base.ToString() + " ItemTitle=" + ViewModel.ItemTitle;
    }

    private void DisposeExistingItems()
    {
      // Clears every callback the old entries hold, so once replaced they no longer call into this
      // page or its view model.
      foreach (var entry in EditView.AllEntries)
      {
        switch (entry)
        {
          case RegistrationItemFormEntry e:
            e.Clicked = null;
            e.InfoClicked = null;
            e.TextValueChanged = null;
            e.SegmentedControlValueChanged = null;
            e.ListButtonClicked = null;
            e.DateChanged = null;
            e.RedGreenCounterValueChanged = null;
            e.GetMaximumDate = null;
            e.GetMinimumDate = null;
            break;
          case SignatureEntry e:
            e.Clicked = null;
            e.SignatureClicked = null;
            break;
          case PhotoFormEntry e:
            e.AdditionalChoiceClicked = null;
            e.PhotoClicked = null;
            break;
          case TaskAttachmentEntry e:
            e.AttachmentClicked = null;
            e.AddTaskAttachment = null;
            break;
          case ButtonFormEntry e:
            e.Clicked = null;
            break;
        }
      }
    }
  }
}
