using System.Windows.Input;
using Common.Caching;
using Common.DependencyServices;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.ViewModels
{
    /// <summary>
    /// Base of the app's view models: the page title, the busy and no-data state that the status
    /// indicators show, refresh commands, and alerts through the page that shows the view model.
    /// </summary>
    public class ViewModelBase : BindableViewModel
    {
        private string pageTitle;
        private bool isBusy;
        private bool noData;
        private string noDataText;
        private string noDataDetail;
        private bool showNoData = true;
        private bool isPullingToRefresh;
        private bool isPullToRefreshEnabled;
        private bool showRefreshButton;
        private ICommand refreshCommand;
        private ICommand pullToRefreshCommand;

        /// <summary>
        /// Alerts and page facts for this view model; attached to a page by SetViewModel.
        /// </summary>
        public ViewModelNavigation Navigation { get; } = new ViewModelNavigation();

        public bool IsDisposed { get; private set; }

        public string PageTitle
        {
            get => pageTitle;
            set
            {
                pageTitle = value;
                OnPropertyChanged();
            }
        }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value)
                {
                    return;
                }

                isBusy = value;
                OnPropertyChanged();
                OnIsBusyChanged();
            }
        }

        /// <summary>
        /// True when there is nothing to show; the page then shows NoDataText and NoDataDetail.
        /// </summary>
        public virtual bool NoData
        {
            get => noData;
            set
            {
                noData = value;
                OnPropertyChanged();
                OnStatusPropertiesChanged();
            }
        }

        public string NoDataText
        {
            get => noDataText;
            set
            {
                noDataText = value;
                OnPropertyChanged();
            }
        }

        public string NoDataDetail
        {
            get => noDataDetail;
            set
            {
                noDataDetail = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The no-data message is shown while there is no data and nothing is loading; setting it
        /// false hides the message altogether.
        /// </summary>
        public bool ShowNoData
        {
            get => showNoData && NoData && !ShowActivityIndicator;
            set
            {
                showNoData = value;
                OnPropertyChanged();
            }
        }

        public bool ShowData => !NoData;

        /// <summary>
        /// The spinner shows while loading with nothing on screen yet, not during pull to refresh.
        /// </summary>
        public bool ShowActivityIndicator => IsBusy && NoData && !IsPullingToRefresh;

        public bool IsPullingToRefresh
        {
            get => isPullingToRefresh;
            set
            {
                isPullingToRefresh = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ShowActivityIndicator));
            }
        }

        public bool IsPullToRefreshEnabled
        {
            get => isPullToRefreshEnabled;
            set
            {
                isPullToRefreshEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool ShowRefreshButton
        {
            get => showRefreshButton;
            set
            {
                showRefreshButton = value;
                OnPropertyChanged();
            }
        }

        public ICommand RefreshCommand
        {
            get => refreshCommand;
            set
            {
                refreshCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand PullToRefreshCommand
        {
            get => pullToRefreshCommand;
            set
            {
                pullToRefreshCommand = value;
                if (value != null)
                {
                    IsPullToRefreshEnabled = true;
                }

                OnPropertyChanged();
            }
        }

        protected virtual void OnIsBusyChanged()
        {
            OnStatusPropertiesChanged();
        }

        /// <summary>
        /// Tells bindings that the busy and no-data state may have changed.
        /// </summary>
        public void SetStatusChanged()
        {
            OnPropertyChanged(nameof(IsBusy));
            OnPropertyChanged(nameof(NoData));
            OnPropertyChanged(nameof(NoDataText));
            OnPropertyChanged(nameof(NoDataDetail));
            OnPropertyChanged(nameof(IsPullingToRefresh));
            OnStatusPropertiesChanged();
        }

        private void OnStatusPropertiesChanged()
        {
            OnPropertyChanged(nameof(ShowData));
            OnPropertyChanged(nameof(ShowActivityIndicator));
            OnPropertyChanged(nameof(ShowNoData));
        }

        /// <summary>
        /// Sets the status after a load that the view model ran itself. The caller sets NoData
        /// first; a failure shows the error message in the detail line.
        /// </summary>
        protected void UpdateNoData(bool failed = false, bool busy = false, string noDataText = null, string noDataDetail = null, bool showRefreshButton = false, string errorMessage = null)
        {
            IsBusy = busy;
            if (!busy)
            {
                IsPullingToRefresh = false;
            }

            NoDataText = failed && string.IsNullOrEmpty(noDataText) ? L.T("An error occurred") : noDataText;
            NoDataDetail = failed && !string.IsNullOrEmpty(errorMessage) ? errorMessage : noDataDetail;
            if (NoData && !busy)
            {
                ShowRefreshButton = showRefreshButton;
            }

            SetStatusChanged();
        }

        /// <summary>
        /// Sets the status from a cache. The caller sets NoData first. While the cache updates the
        /// page shows it is busy; when its last update failed and there is nothing to show, the
        /// text says why (no connection or an error) if showFailure is set.
        /// </summary>
        protected void UpdateNoData(ICache cache, bool showFailure, string noDataText = null, string noDataDetail = null, bool updatingText = false, bool updateBusy = true)
        {
            var updating = cache?.Updating == true;
            if (updateBusy)
            {
                IsBusy = updating;
            }

            if (!updating)
            {
                IsPullingToRefresh = false;
            }

            if (NoData && updating && updatingText)
            {
                NoDataText = L.T("Updating") + "...";
                NoDataDetail = null;
            }
            else if (NoData && showFailure && cache?.UpdateFailed == true)
            {
                var online = DependencyServiceFactory.AppUtils.IsInternetAvailable();
                NoDataText = online ? L.T("An error occurred") : L.T("No connection");
                NoDataDetail = noDataDetail;
            }
            else
            {
                NoDataText = noDataText;
                NoDataDetail = noDataDetail;
            }

            SetStatusChanged();
        }

        /// <summary>
        /// Attaches this view model to the page that shows it: the page binds to it and alerts go
        /// through it.
        /// </summary>
        public void SetViewModel(Page page)
        {
            if (page is Controls.ExtendedContentPage contentPage)
            {
                contentPage.SetViewModel(this);
            }
            else if (page is Controls.ExtendedPopupPage popupPage)
            {
                popupPage.SetViewModel(this);
            }
            else if (page != null)
            {
                page.BindingContext = this;
                Navigation.Page = page;
            }
        }

        /// <summary>
        /// Releases what the view model holds on to, such as cache and outbox subscriptions, when
        /// its page goes away.
        /// </summary>
        public virtual void DisposeViewModel()
        {
        }

        /// <summary>
        /// Disposes the view model once, for the page it was attached to.
        /// </summary>
        internal void DisposeOnce()
        {
            if (IsDisposed)
            {
                return;
            }

            IsDisposed = true;
            DisposeViewModel();
        }
    }
}
