/*
 * Shows one level of the checklist folder tree as a selectable list. The constructor builds a view
 * model for the given folder (null for the top level), runs a first update and subscribes to the
 * checklist configuration's StatusChanged event, which re-runs the toolbar setup. Choosing a
 * folder pushes another instance of this page for that folder, and choosing a checklist pushes a
 * ChecklistListPage. The plus button opens a new form registration modally; once it is sent, a
 * drawing page may be pushed. DisposePage drops the subscription to the project-wide cache.
 */
using System;
using System.Collections.Generic;
using Field.Caching;
using Field.Service;
using Xamarin.Forms;
using Common.Extensions;
using Field.Controls.Form;

namespace Field.Views
{
  internal class ChecklistFoldersPage : Common.Views.SelectItemPage
  {
    private ViewModels.ChecklistFoldersViewModel ViewModel => base.ViewModel as ViewModels.ChecklistFoldersViewModel;
    /// <summary>
    /// Cleared at the end of the first OnAppearing, so every later appearance refreshes the list.
    /// </summary>
    private bool justCreated = true;

    public ChecklistFoldersPage(APP_ChecklistFolder folder = null)
      : base(new ViewModels.ChecklistFoldersViewModel(folder))
    {
      BindingContext = ViewModel;
      TopStatusBarEnabled = true;

      ViewModel.Update(loadFromCache: true);
      // Paired with the removal in DisposePage, because the handler is held by a project-wide
      // singleton.
      ProjectCache.Instance.ChecklistConfiguration.StatusChanged += ChecklistConfiguration_StatusChanged;
      SetupToolBarItems();
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      // Do not run refresh first time page is opened as we have just ran one
      if (!justCreated)
      {
        ViewModel?.Update(false, true);
      }
      justCreated = false;
    }

    public override void DisposePage()
    {
      ProjectCache.Instance.ChecklistConfiguration.StatusChanged -= ChecklistConfiguration_StatusChanged;
      base.DisposePage();
    }

    protected void SetupToolBarItems()
    {
      // The plus item is added only when creating checklists is allowed.
      if (ProjectCache.Instance.ChecklistConfiguration.CanCreateChecklists == true)
      {
        List<Common.Controls.ExtendedToolbarItem> toolbarItems = new List<Common.Controls.ExtendedToolbarItem>
        {
          new Common.Controls.ExtendedToolbarItem
          {
            IconImageSource = "Plus.png",
            Priority = 0,
            Order = ToolbarItemOrder.Primary,
            Command = new Common.Utilities.ClickCommand(ShowComposePage)
          }
        };

        // The toolbar change is sent to the main thread, because this method also runs from the
        // StatusChanged handler.
        Device.BeginInvokeOnMainThread(() =>
        {
          SetToolbarItems(toolbarItems);
        });
      }
    }

    private void ChecklistConfiguration_StatusChanged(object sender, bool e)
    {
      SetupToolBarItems();
    }

    private async void ShowComposePage()
    {
      Common.Utilities.Analytics.TrackEvent("Registration", "New", "ChecklistFoldersPage");
      Page page = await Utilities.RegistrationUtilities.GetNewRegistrationPage(Models.RegistrationMode.Form);
      if (page != null)
      {
        (page as Utilities.IComposePage).RegistrationSentCallback = GoToDrawingAfterRegistration;
        await Navigation.PushModalAsyncFixed(new Common.Controls.ExtendedNavigationPage(page));
      }
    }

    private void GoToDrawingAfterRegistration(Utilities.RegistrationSentResult result)
    {
      var drawingPage = Utilities.RegistrationUtilities.GetDrawingAfterRegistrationSent(result);
      if (drawingPage != null)
      {
        Navigation.PushAsyncFixed(drawingPage);
      }
    }

    protected override void OnItemSelected(Common.Controls.ListItem selectedItem)
    {
      // A null selection, or an item whose Data is not a folder, is ignored.
      if (!(selectedItem?.Data is APP_ChecklistFolder folder))
      {
        return;
      }

      if (folder.Type == APP_ChecklistFolderTypeEnum.Checklist)
      {
        // A missing ChecklistTypeID is passed on as 0.
        Navigation.PushAsyncFixed(new ChecklistListPage(folder.ChecklistTypeID ?? 0));
      }
      else if (folder.Type == APP_ChecklistFolderTypeEnum.Folder)
      {
        Navigation.PushAsyncFixed(new ChecklistFoldersPage(folder));
      }
    }

    public override string ToString()
    {
      return base.ToString() + " FolderName=" + ViewModel.FolderName;
    }
  }
}
