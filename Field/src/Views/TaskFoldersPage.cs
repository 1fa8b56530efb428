/*
 * Shows the task folders as a table of navigation entries, built from the view model's folder
 * items plus a Drafts entry and a Saved filters entry. When the view model raises ItemsChanged,
 * the table is either patched in place or rebuilt on the main thread. FolderToFormEntry maps each
 * folder name, plus two fixed keys, to its entry so that a patch only changes values and
 * visibility. A rebuild happens only on the first build or when the folder names no longer match
 * the map. The toolbar offers a new-registration button whenever the task configuration allows
 * creating tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Common;
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using Common.Views;
using Common.Controls;
using Field.Utilities;
using Field.Models;
using Field.Caching;
using Field.Service;
using Field.ViewModels;
using System.Threading.Tasks;

namespace Field.Views
{
	class TaskFoldersPage : TablePage
	{
		TaskFoldersViewModel ViewModel;
		bool listCreated;
		/// <summary>
		/// After a build, this holds one key per distinct folder name plus "DraftEntry" and
		/// "CustomFiltersEntry"; FoldersChanged counts on those two extra keys.
		/// </summary>
		Dictionary<string, NavigateFormEntry> FolderToFormEntry = new Dictionary<string, NavigateFormEntry>();
		object listLock = new object();
		/// <summary>
		/// Lets the first OnAppearing skip a non-cache reload, because the constructor has just
		/// loaded from cache.
		/// </summary>
		bool justCreated = true;

		public TaskFoldersPage()
		{
			ViewModel = new TaskFoldersViewModel();
			BindingContext = ViewModel;
			PageStatusIndicator.ButtonVisible = true;

			ProjectCache.Instance.TaskConfiguration.StatusChanged += TaskConfiguration_StatusChanged;
			ViewModel.FooterChanged += ViewModel_FooterChanged;
            ViewModel.ItemsChanged += ViewModel_ItemsChanged;
			// The first load comes from cache only; later appearances reload with loadFromCache
			// false.
			ViewModel.Update(loadFromCache: true);

			EnablePullToRefresh = true;
			TopStatusBarEnabled = true;
			SetupToolbarItems();
			SetupFolders();
		}

        protected override void OnAppearing()
		{
			base.OnAppearing();
			if (!justCreated)
			{
                ViewModel?.Update(loadFromCache: false);
            }
			justCreated = false;
            ViewModel?.UpdateDraftNumber();
		}

        void TaskConfiguration_StatusChanged(object sender, bool e)
        {
            // The toolbar is UI state, so the rebuild is queued onto the main thread whatever
            // thread raised the event.
            Device.BeginInvokeOnMainThread(SetupToolbarItems);
        }

        void ViewModel_ItemsChanged(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(SetupFolders);
        }

        /// <summary>
        /// Removes the handlers added in the constructor, so the shared ProjectCache instance and
        /// the view model no longer point back at this page.
        /// </summary>
        public override void DisposePage()
		{
			ProjectCache.Instance.TaskConfiguration.StatusChanged -= TaskConfiguration_StatusChanged;
			ViewModel.FooterChanged -= ViewModel_FooterChanged;
            ViewModel.ItemsChanged -= ViewModel_ItemsChanged;
			base.DisposePage();
		}

		async void ShowComposePage()
		{
			Analytics.TrackEvent("Registration", "New", "TaskFoldersPage");
			var composePage = await RegistrationUtilities.GetNewRegistrationPage(RegistrationMode.Task);
			// A null page means no registration page is shown; otherwise a sent registration can
			// lead straight on to its drawing.
			if (composePage != null)
			{
				((IComposePage)composePage).RegistrationSentCallback = GoToDrawingAfterRegistration;
				Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(composePage));
			}
		}

		void GoToDrawingAfterRegistration(RegistrationSentResult result)
		{
			var drawingPage = RegistrationUtilities.GetDrawingAfterRegistrationSent(result);
			if (drawingPage != null)
			{
				Navigation.PushAsyncFixed(drawingPage);
			}
		}

		/// <summary>
		/// Returns null; this page fills Table.Items itself in SetupListItems.
		/// </summary>
		protected override List<FormSection> GetListItems()
		{
			return null;
		}

		void SetupFolders()
		{
			// SetupFolders can be queued repeatedly, and the lock keeps a rebuild and an in-place
			// update from interleaving on FolderToFormEntry.
			lock (listLock)
			{
				if (listCreated && !FoldersChanged)
				{
					UpdateListItems();
				}
				else
				{
					SetupListItems();
				}
			}
		}

		void UpdateListItems()
		{
			foreach (var item in ViewModel.GetFolderItems())
			{
                NavigateFormEntry entry;
				if (FolderToFormEntry.TryGetValue(item.Name, out entry))
				{
					entry.Value = item.Value;
                    // A folder is shown when it holds tasks or is the All folder; a null
                    // TaskFolder makes the lifted comparison false, so it is hidden unless its
                    // type is All.
                    entry.Visible = (item.TaskFolder?.Count > 0) || (item.TaskFolderType == APP_TaskFolderTypeEnum.All);
				}
			}
            NavigateFormEntry draftEntry;
            if (FolderToFormEntry.TryGetValue("DraftEntry", out draftEntry))
            {
                draftEntry.Value = ViewModel.DraftNumber;
                draftEntry.Visible = ViewModel.ShowDrafts;
            }
            NavigateFormEntry customFiltersEntry;
            if (FolderToFormEntry.TryGetValue("CustomFiltersEntry", out customFiltersEntry))
            {
                customFiltersEntry.Visible = ViewModel.ShowCustomFilters;
            }
        }

		/// <summary>
		/// Clears the map first. With no folder items it returns before touching Table.Items, so
		/// the old rows stay and the map stays empty. FoldersChanged then compares 0 with 0 - 2,
		/// returns true, and forces another rebuild next time.
		/// </summary>
		void SetupListItems()
		{
			FolderToFormEntry.Clear();
			var folderItems = ViewModel.GetFolderItems();
			if (folderItems == null || !folderItems.Any())
			{
				return;
			}
			var items = new List<FormSection>();
			var section = new FormSection();
			foreach (var item in folderItems)
			{
				var entry = new NavigateFormEntry(item.Name, item.Value)
				{
                    Visible = (item.TaskFolder?.Count > 0) || (item.TaskFolderType == APP_TaskFolderTypeEnum.All),
					Image = RegistrationUtilities.FolderToImage(item.TaskFolderType),
					ImageTintColor = RegistrationUtilities.IconColor(item.TaskFolderType),
					Clicked = () =>
					{
						if (item.TaskFolder != null)
						{
							Navigation.PushAsyncFixed(new TaskListPage(item.TaskFolder));
						}
					}
				};
                // The first item with a name wins. Later items with the same name are left out of
                // the table and reported along with every item sharing that name.
                if (!FolderToFormEntry.ContainsKey(item.Name))
				{
					section.Children.Add(entry);
                    FolderToFormEntry.Add(item.Name, entry);
                }
                else
                {
                    var duplicates = folderItems.Where(i => i.Name == item.Name).Select(d => $"Name: {d.Name} - Value: {d.Value}").ToList();
                    string duplicateErrorDetails = string.Join("  |  ", duplicates);
                    CalbedexUtil.ReportError("TaskFoldersPage.SetupListItems - Duplicates: " + duplicateErrorDetails);
                }
            }
            if (folderItems.Any())
			{
				items.Add(section);
                // Drafts gets a section of its own after the folders, while Saved filters is
                // appended to the end of the folder section.
                var draftEntry = new NavigateFormEntry(Common.Utilities.L.T("Drafts"), ViewModel.DraftNumber)
                {
                    Visible = ViewModel.ShowDrafts,
                    Image = "TaskDrafts.png",
                    Clicked = () =>
                    {
                        Navigation.PushAsyncFixed(new DraftsPage());
                    }
                };
                var customFiltersEntry = new NavigateFormEntry(Common.Utilities.L.T("Saved filters"), null)
                {
                    Visible = ViewModel.ShowCustomFilters,
                    Image = "TaskCustomFilters.png",
                    Clicked = () =>
                    {
                        Navigation.PushAsyncFixed(new CustomTaskFiltersPage());
                    }
                };
                var draftFormSection = new FormSection()
                {
                    Children = new List<FormEntry>()
                    {
                        draftEntry
                    }
                };
                // These keys must match the lookups in UpdateListItems, and they account for the 2
                // subtracted in FoldersChanged.
                FolderToFormEntry.Add("DraftEntry", draftEntry);
                FolderToFormEntry.Add("CustomFiltersEntry", customFiltersEntry);
                items.Add(draftFormSection);
                section.Children.Add(customFiltersEntry);
            }
			Table.Items = items;
			listCreated = true;
		}

        /// <summary>
        /// The two fixed entries are subtracted from the map count. With 5 distinct folders the map
        /// holds 7 and 7 - 2 = 5, so the folders count as changed only if some name is missing from
        /// the map.
        /// </summary>
        public bool FoldersChanged => ViewModel.GetFolderItems().ToList().Count != FolderToFormEntry.Count - 2 ||
            ViewModel.GetFolderItems().Any(x => !FolderToFormEntry.ContainsKey(x.Name));

		void SetupToolbarItems()
		{
			// CanCreateTasks must be exactly true. Otherwise SetToolbarItems is not called at all.
			if (ProjectCache.Instance.TaskConfiguration.CanCreateTasks == true)
			{
				var item = new ExtendedToolbarItem
				{
					Text = Common.Utilities.L.T("New registration"),
					Order = ToolbarItemOrder.Primary,
					Priority = 2,
					Command = new ClickCommand(ShowComposePage),
					IconImageSource = "Plus.png"
				};
				SetToolbarItems(new[] { item });
			}
		}

		void ViewModel_FooterChanged(object sender, string e)
		{
			TableFooterText = e;
		}

		public override string ToString()
		{
			// Adds the current project name and ID to the base description.
			return String.Format("{0} ProjectName={1} ProjectID={2}", base.ToString(), ProjectCache.Instance.ProjectConfiguration?.ProjectName, ProjectCache.Instance.ProjectID);
		}
	}
}
