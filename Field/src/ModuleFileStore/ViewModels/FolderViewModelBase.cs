/*
 * Base class for folder screens. It adds bindable footer texts, offline and container members
 * whose defaults subclasses override, and the searchable list of ViewModelSearchable, filtered on
 * item text and description. Pull-to-refresh and the refresh command both call the abstract Update
 * with loadFromCache false, and pull-to-refresh also resets offline state. Each time SearchedItems
 * changes to a non-null value, every item's status is refreshed.
 */
using System.Collections.Generic;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.ModuleFileStore.Utilities;
using Field.Service;
using Xamarin.Forms;

namespace Field.ModuleFileStore.ViewModels
{
    public abstract class FolderViewModelBase : ViewModelSearchable<FileStoreListItem>
    {
        string _FooterText;
        string _FooterDetailText;

        public abstract APP_FileStoreFolderTypeEnum FolderType { get; }

        public abstract string Description { get; }

        public abstract void Update(bool loadFromCache, bool resetOffline = false);

        public string FooterText
        {
            get
            {
                return _FooterText;
            }
            set 
            {
                _FooterText = value; 
                OnPropertyChanged(nameof(FooterText));
            }
        }

        public string FooterDetailText
        {
            get
            {
                return _FooterDetailText;
            }
            set 
            {
                _FooterDetailText = value; 
                OnPropertyChanged(nameof(FooterDetailText));
            }
        }

        public bool IsRoot { get; protected set; }

        /// <summary>
        /// The defaults describe a screen with no offline support, no container and no gallery.
        /// </summary>
        public virtual bool IsSelectedForOffline => false;

        public virtual bool ShowOfflineButton => false;

        public virtual bool ChangeOfflineStatusEnabled => false;

        public virtual int? ContainerID => null;

        public virtual string ContainerName => null;

        public virtual List<GalleryItem> GalleryItems => null;

        public virtual bool ShowRefreshButton => true;

        public FolderViewModelBase()
        {
            PullToRefreshCommand = new ClickCommand(ExecutePullToRefresh);
            RefreshCommand = new ClickCommand(() => Update(false));
            // Listens to its own PropertyChanged to react to SearchedItems, and removes the
            // handler in DisposeViewModel.
            PropertyChanged += OnPropertyChanged;
        }

        public virtual void UpdateStatus()
        {
            // Ungrouped items take precedence; grouped items are walked only when there is no
            // ungrouped list.
            if (UngroupedItems != null)
            {
                foreach (var item in UngroupedItems)
                    item.UpdateStatus();
            }
            else if (GroupedItems != null)
            {
                foreach (var group in GroupedItems)
                    foreach (var item in group)
                        item.UpdateStatus();
            }
        }

        public virtual bool CanAddFile()
        {
            return false;
        }

        public virtual void ToggleOffline()
        {
        }

        void ExecutePullToRefresh()
        {
            // Marks pull-to-refresh as in progress, then reloads without cache and with
            // resetOffline true.
            IsPullingToRefresh = true;
            Update(false, true);
        }

        protected override bool IncludeItem(string searchString, FileStoreListItem storeListItem)
        {
            return CalbedexUtil.ContainsWords(searchString, storeListItem.Text, storeListItem.Description);
        }

        /// <summary>
        /// Null items or null text sort as an empty string.
        /// </summary>
        protected override string GetOrderByString(FileStoreListItem item) => item?.Text ?? string.Empty;

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs p)
        {
            if (p.PropertyName == nameof(SearchedItems) && SearchedItems != null)
                UpdateStatus();
        }

        public override void DisposeViewModel()
        {
            base.DisposeViewModel();
            PropertyChanged -= OnPropertyChanged;
        }
    }
}
