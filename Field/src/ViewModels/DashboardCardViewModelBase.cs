/*
 * Generic base for dashboard cards. It holds the item list, the badge count and the current
 * project, and turns their changes into property notifications for Items, ShowCard, Loading,
 * NoData and BadgeValue. Subclasses supply ShowCard, LastUpdated and Update, and set Items and
 * BadgeValue from their own cache handlers. The constructor subscribes to the project
 * configuration cache so that CurrentProject and ShowCard follow configuration changes, and
 * DisposeViewModel removes that subscription. IsBusyChanged lets a parent view model recompute
 * aggregate busy state, footer text and badges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.ViewModels;
using Field.Caching;
using Field.Service;

namespace Field.ViewModels
{
    public abstract class DashboardCardViewModelBase<I> : ViewModelBase, IDashboardCardViewmodel
    {
        #region private fields

        private IEnumerable<I> _Items;
        public int _BadgeValue;

        #endregion private fields

        /// <summary>
        /// Raised from OnIsBusyChanged, which the Items setter also calls, so listeners hear about
        /// new data as well as busy changes.
        /// </summary>
        public event EventHandler IsBusyChanged;

        #region abstract properties

        public abstract DateTime? LastUpdated { get; }

        #endregion abstract properties

        #region abstract methods

        public abstract void Update(bool loadFromCache);

        #endregion abstract methods

        #region Public Properties

        public ProjectItem CurrentProject { get; set; }

        public IEnumerable<I> Items
        {
            get { return _Items; }
            set
            {
                _Items = value;
                OnPropertyChanged(nameof(Items));
                // Loading and NoData both depend on Items, so they are re-notified here by going
                // through OnIsBusyChanged, which also raises IsBusyChanged.
                OnIsBusyChanged();
                OnPropertyChanged(nameof(ShowCard));
            }
        }

        public abstract bool ShowCard
        {
            get;
        }

        public int BadgeValue
        {
            get { return _BadgeValue; }
            set
            {
                _BadgeValue = value;
                OnPropertyChanged(nameof(BadgeValue));
            }
        }

        /// <summary>
        /// True for null or empty Items; for example, null Items skips Any, ?? gives false, and the
        /// negation gives true.
        /// </summary>
        public override bool NoData => !(Items?.Any() ?? false);

        /// <summary>
        /// Once Items has been set, even to an empty sequence, later refreshes no longer count as
        /// Loading.
        /// </summary>
        public bool Loading => IsBusy && Items == null;

        #endregion

        protected DashboardCardViewModelBase(ProjectItem currentProject)
        {
            CurrentProject = currentProject;
            ProjectCache.Instance.ProjectConfiguration.CacheChanged +=  ProjectConfigurationOnCacheChanged;
            OnPropertyChanged(nameof(ShowCard));
        }

        private void ProjectConfigurationOnCacheChanged(object sender, EventArgs e)
        {
            var updatedCurrentProject = ProjectCache.Instance.ProjectConfiguration?.Project;
            // If the configuration has no project, the previous CurrentProject is kept, but
            // ShowCard is still re-notified.
            if (updatedCurrentProject != null)
            {
                CurrentProject = updatedCurrentProject;
            }

            OnPropertyChanged(nameof(ShowCard));
        }

        protected override void OnIsBusyChanged()
        {
            OnPropertyChanged(nameof(Loading));
            OnPropertyChanged(nameof(NoData));
            base.OnIsBusyChanged();
            IsBusyChanged?.Invoke(this, EventArgs.Empty);
        }

        public string GetNoDataText(bool failed, string defaultNoData)
        {
            // Connectivity is checked before the failure flag, so an offline device shows "No
            // connection" even when failed is false.
            if (!Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
                return Common.Utilities.L.T("No connection");
            if (failed)
                return Common.Utilities.L.T("An error occurred");
            else
                return defaultNoData;
        }

        public override void DisposeViewModel()
        {
            ProjectCache.Instance.ProjectConfiguration.CacheChanged -= ProjectConfigurationOnCacheChanged;
            base.DisposeViewModel();
        }

    }
}
