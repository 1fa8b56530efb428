using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Field.Caching;
using Field.Models;
using Field.ModuleFileStore.Caching;
using Field.ModuleFileStore.Utilities;
using Field.ModuleFileStore.ViewModels;
using Field.Service;
using Field.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.ModuleFileStore.Views
{
	public class FolderPage : ExtendedContentPage
	{
		FolderViewModelBase ViewModel;

	    private readonly Func<APP_FileStoreFile, bool> FilePicked;
	    private bool IsFilePickerMode => FilePicked != null;

        public FolderPage(APP_FileStoreFolderTypeEnum type, APP_FileStoreFolder folder = null, Func<APP_FileStoreFile, bool> filePicked = null)
        {
        	bool showTitleButton = true;

            FilePicked = filePicked;

			switch (type)
			{
				case APP_FileStoreFolderTypeEnum.Files:
				case APP_FileStoreFolderTypeEnum.PublishedFiles:
				case APP_FileStoreFolderTypeEnum.SharedFiles:
					ViewModel = new FolderViewModel(type, folder);
					showTitleButton = ViewModel.IsRoot;
					break;
				case APP_FileStoreFolderTypeEnum.DistributionList:
					ViewModel = new DistributionListsFolderViewModel();
					break;
				case APP_FileStoreFolderTypeEnum.VersionSet:
					ViewModel = new VersionSetsFolderViewModel();
					break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }

			SetupUI(ViewModel, showTitleButton);
        }

		public FolderPage(APP_DistributionList list, Func<APP_FileStoreFile, bool> filePicked = null)
		{
		    FilePicked = filePicked;
            ViewModel = new DistributionListFolderViewModel(list);
			BindingContext = ViewModel;
			InitializeComponent();
			SetupToolbarItems();
		}

		public FolderPage(APP_VersionSet versionSet, Func<APP_FileStoreFile, bool> filePicked = null)
		{
		    FilePicked = filePicked;
            ViewModel = new VersionSetFolderViewModel(versionSet);
			BindingContext = ViewModel;
			InitializeComponent();
			SetupToolbarItems();
		}

		FolderPage(FolderViewModelBase viewModel, bool showTitleButton, Func<APP_FileStoreFile, bool> filePicked = null)
		{
		    FilePicked = filePicked;
            ViewModel = viewModel;
			SetupUI(viewModel, showTitleButton);
		}

		private void SetupUI(FolderViewModelBase viewModel, bool showTitleButton = false)
		{
			this.SetViewModel(viewModel);

            Task.Run(() => ViewModel.Update(loadFromCache: true)).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);

			InitializeComponent();

			if (showTitleButton)
			{
				NavigationPage.SetBackButtonTitle(this, L.T("Back"));
				this.SetToolbarTitleCommand(new ClickCommand(ToolbarTitleClicked));
			}

			SetupToolbarItems();
		}

		void SetupToolbarItems()
		{
			var items = new List<ExtendedToolbarItem>();

            if (IsFilePickerMode)
            {
                items.Add(ToolbarExtensions.CreateCloseButton(new ClickCommand(() =>
                {
                    Navigation.PopModalAsyncFixed();
                })));
            }

			if (ViewModel.FolderType == APP_FileStoreFolderTypeEnum.Files && !IsFilePickerMode)
			{
				items.Add(new ExtendedToolbarItem
				{
					Icon = "Plus.png",
					Priority = 1,
					Order = ToolbarItemOrder.Primary,
					Command = new ClickCommand(AddButton_OnClicked)
				});
			}
			if (ViewModel.ShowOfflineButton && !IsFilePickerMode)
			{
				items.Add(new ExtendedToolbarItem
				{
					Text = ViewModel.IsSelectedForOffline ? L.T("Remove from device") : L.T("Make available offline"),
					Icon = "CloudDownload.png",
					Order = ToolbarItemOrder.Secondary,
					Command = new ClickCommand(OfflineButton_OnClicked)
				});
			}
			SetToolbarItems(items);
		}

		void SearchTextChanged(object sender, TextChangedEventArgs args)
		{
			ViewModel.PerformSearch(args.NewTextValue);
		}

		void SearchButtonPressed(object sender, EventArgs e)
		{
			var searchbar = sender as SearchBar;
			searchbar.Unfocus();
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			object item = (FolderListView.SelectedItem as FileStoreListItem)?.Data;

			switch (item)
			{
				case APP_FileStoreFolder folder:
					OpenFolder(folder);
					break;
				case APP_DistributionList list:
					OpenDistributionList(list);
					break;
				case APP_VersionSet set:
					OpenVersionSet(set);
					break;
				case APP_FileStoreFile file:
				{
					if (IsFilePickerMode)
					{
					    if (FilePicked(file))
					    {
					        await Navigation.PopModalAsyncFixed();
					    }
					    else
					    {
					        FolderListView.SelectedItem = null;
					    }
					}
					else
					{
						var galleryItems = file.GetFileClass() == FileClass.Media ? ViewModel.GalleryItems : null;
						var page = await file.GetFilePage(relatedGalleryItems: galleryItems);
						if (page is GalleryPage galleryPage)
							galleryPage.Closed += FolderPage_Closed;

						await Navigation.PushAsyncFixed(page);
					}
					break;
				}
			}
		}

		void FolderPage_Closed(object sender, EventArgs e)
		{
            (sender as GalleryPage).Closed -= FolderPage_Closed;
            // Lets pop back to folder page
            Navigation.PopAsyncFixed();
		}

		void OpenFolder(APP_FileStoreFolder folder)
		{
			var page = new FolderPage(folder.FolderType, folder, FilePicked);
			Navigation.PushAsyncFixed(page);
		}

		void OpenDistributionList(APP_DistributionList list)
		{
			var page = new FolderPage(list, FilePicked);
			Navigation.PushAsyncFixed(page);
		}

		void OpenVersionSet(APP_VersionSet versionSet)
		{
			var page = new FolderPage(versionSet, FilePicked);
			Navigation.PushAsyncFixed(page);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The default item in the list view is cached after the user select a item, here we ensure that the item can be selected again
			FolderListView.SelectedItem = null;

			ViewModel.UpdateStatus();
		}

		public async void DropDown_OnTapping(object sender, object selectedItem)
		{
			object item = ((FileStoreListItem)selectedItem).Data;

			switch (item)
			{
				case APP_FileStoreFile file:
					await file.HandleDropDownTap(Navigation, IsFilePickerMode);
					break;
				case APP_FileStoreFolder folder:
					await folder.HandleDropDownTap(IsFilePickerMode);
					break;
			}

			SetupToolbarItems();
		}

		void AddButton_OnClicked()
		{
			Analytics.TrackEvent("File", "Upload", "FolderPage");
			if (!ViewModel.CanAddFile())
				return;

			DependencyServiceFactory.Document.ShowDocumentPicker(async url =>
			{
				var page = new UploadFilePage(url, ViewModel.ContainerID);
				page.Popped += UploadPage_Popped;
				await Navigation.PushModalAsync(new ExtendedNavigationPage(page));
			});
		}

		void UploadPage_Popped(object sender, EventArgs e)
		{
			(sender as UploadFilePage).Popped -= UploadPage_Popped;
			ViewModel.Update(false);
		}

		void OfflineButton_OnClicked()
		{
			if (!ViewModel.ChangeOfflineStatusEnabled)
			{
				DisplayAlert(L.T("Cannot remove this folder"), L.T("A parent folder has been selected for offline and you have to remove that folder first."), L.T("OK"));
				return;
			}

			ViewModel.ToggleOffline();

			FileOfflineManager.Instance.Fire();

			SetupToolbarItems();
		}

		async void ToolbarTitleClicked()
		{
			var projectItem = ProjectCache.Instance.ProjectConfiguration.Project;
			if (projectItem == null)
				return;
			
			var actionItems = new List<ActionSheetItem>();

			var filesItem = new ActionSheetItem(L.T("Files"), "FolderSelected.png");
			var publishedFilesItem = new ActionSheetItem(L.T("Published files"), "FileStorePublishedFiles.png");
			var sharedFilesItem = new ActionSheetItem(L.T("Shared files"), "FileStoreSharedFiles.png");
			var distributionListsItem = new ActionSheetItem(L.T("Distribution lists"), "FileStoreDistributionList.png");
			var versionSetsItem = new ActionSheetItem(L.T("Version sets"), "FileStoreVersionSet.png");
			var offlineFiles = new ActionSheetItem(L.T("Offline files"), Device.RuntimePlatform == Device.iOS ? "CloudDownloadSelected.png" : "CloudDownload.png");

			if (projectItem.FilesEnabled)
				actionItems.Add(filesItem);

			if (projectItem.SharedFilesEnabled)
				actionItems.Add(sharedFilesItem);

			if (projectItem.PublishedFilesEnabled)
				actionItems.Add(publishedFilesItem);

			if (projectItem.VersionSetsEnabled)
				actionItems.Add(versionSetsItem);

			if (projectItem.DistributionListsEnabled)
				actionItems.Add(distributionListsItem);

			actionItems.Add(offlineFiles);

			var actionResult = await ActionSheet.Show(actionItems);

			FolderPage page = null;

			if (actionResult == distributionListsItem)
			{
				page = new FolderPage(APP_FileStoreFolderTypeEnum.DistributionList, null, FilePicked);
			}
			else if (actionResult == filesItem)
			{
				page = new FolderPage(APP_FileStoreFolderTypeEnum.Files, null, FilePicked);
			}
			else if (actionResult == publishedFilesItem)
			{
				page = new FolderPage(APP_FileStoreFolderTypeEnum.PublishedFiles, null, FilePicked);
			}
			else if (actionResult == sharedFilesItem)
			{
				page = new FolderPage(APP_FileStoreFolderTypeEnum.SharedFiles, null, FilePicked);
			}
			else if (actionResult == versionSetsItem)
			{
				page = new FolderPage(APP_FileStoreFolderTypeEnum.VersionSet, null, FilePicked);
			}
			else if (actionResult == offlineFiles)
			{
				page = new FolderPage(new OfflineFolderViewModel(), true, FilePicked);
			}

			if (page != null)
			{
				Navigation.ReplacePage(this, page);
			}
		}

		void SearchOnFocused(object sender, FocusEventArgs e)
		{
			if (ViewModel.FolderType.IsFileFolder() || (ViewModel.FolderType == APP_FileStoreFolderTypeEnum.DistributionList && ViewModel.ContainerID > 0) || (ViewModel.FolderType == APP_FileStoreFolderTypeEnum.VersionSet && ViewModel.ContainerID > 0))
			{
				var page = new FileSearchPage(ViewModel.FolderType, ViewModel.ContainerID.GetValueOrDefault(), ViewModel.ContainerName, IsFilePickerMode ? Search_FilePicked : (Func<APP_FileStoreFile, bool>)null);
				Navigation.PushModalAsyncFixed(new FileSearchNavigationPage(page), true, false);
				FileSearchBar.Unfocus();
			}
		}

		bool Search_FilePicked(APP_FileStoreFile file)
		{
            if (!FilePicked(file))
            {
                return false;
            }

            Navigation.PopModalAsyncFixed();
            Navigation.PopModalAsyncFixed();

		    return true;
		}
        public override string ToString()
        {
            return base.ToString() + " " + ViewModel.Description;
        }

		public override void DisposePage()
		{
			StatusBar?.Dispose();
		}

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private PageStatusBar StatusBar;

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private ExtendedSearchBar FileSearchBar;

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private ExtendedListView FolderListView;

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		void InitializeComponent()
		{
			Extensions.LoadFromXaml(this, typeof(FolderPage));
			StatusBar = this.FindByName<PageStatusBar>("StatusBar");
			FileSearchBar = this.FindByName<ExtendedSearchBar>("FileSearchBar");
			FolderListView = this.FindByName<ExtendedListView>("FolderListView");
		}
	}
}
