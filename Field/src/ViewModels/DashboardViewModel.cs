/*
 * Drives the dashboard page. It combines its card view models' busy state, update times and badge
 * counts into the pull-to-refresh flag, the footer text and the Dashboard tab badge, and exposes
 * flags for project-dependent cards and the safety observation button. Refreshes come from
 * pull-to-refresh, the refresh command, task outbox changes and connectivity changes, and each
 * path goes through Update. Every card's IsBusyChanged event routes to UpdateBusy. CardViewModels
 * must be assigned before Update, UpdateBusy or UpdateTabBadge runs, because those methods use it
 * without a null check.
 */
using Common.Caching.Synchronization;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Service;
using Field.Utilities;
using Field.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Field.Views.ModulesTabbedPage;
using static Common.Utilities.CalbedexUtil;

namespace Field.ViewModels
{
    class DashboardViewModel : ViewModelBase
    {
        public ProjectItem CurrentProject { get; set; }

        private List<IDashboardCardViewmodel> _CardViewModels;
        public List<IDashboardCardViewmodel> CardViewModels
        {
            get
            {
                return _CardViewModels;
            }
            set
            {
                // Handlers move from the old list to the new one, so replaced cards stop
                // triggering UpdateBusy and the new cards start doing so.
                _CardViewModels?.ForEach(vm => vm.IsBusyChanged -= OnIsBusyChanged);
                _CardViewModels = value;
                _CardViewModels?.ForEach(vm => vm.IsBusyChanged += OnIsBusyChanged);
                OnPropertyChanged(nameof(CardViewModels));
            }
        }

        public bool ShowTestPlansCard => CurrentProject.TestPlansEnabled;
        public bool ShowInspectionPlansCard => CurrentProject.InspectionPlansEnabled;
        public bool ShowFormsCard => CurrentProject.FormsEnabled;
        /// <summary>
        /// True only when a task configuration exists and one of its allowed templates is both a
        /// safety observation and active; a null configuration gives false.
        /// </summary>
        public bool ShowSafetyObservationButton => ProjectCache.Instance.TaskConfiguration?.GetTaskTemplatesAllowed(false).Exists(x => x.IsSafetyObservation && x.IsActive)??false;

        private string _FooterText;
        public string FooterText
        {
            get { return _FooterText; }
            set { _FooterText = value; OnPropertyChanged(nameof(FooterText)); }
        }

        public DashboardViewModel(ProjectItem currentProject)
        {
            CurrentProject = currentProject;
            PageTitle = ModulesUtilities.TabName(FieldTab.Dashboard, true);
            PullToRefreshCommand = new ClickCommand(ExecutePullToRefresh);
            RefreshCommand = new ClickCommand(() => Update());
            Outbox<TaskAction>.Instance.Changed += TaskOutbox_Changed;
            ProjectCache.Instance.TaskConfiguration.CacheChanged += TaskConfigurationOnCacheChanged;
            Connectivity.ConnectivityChanged += ConnectivityOnConnectivityChanged;
        }

        private void TaskConfigurationOnCacheChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(ShowSafetyObservationButton));
        }

        private void ConnectivityOnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // A connectivity change forces a reload that does not come from the cache, since the
            // cards' empty-state text depends on whether the internet is available.
            Update(false);
        }

        private void TaskOutbox_Changed(object sender, TaskAction e)
        {
            // Uses the default loadFromCache of false, so a queued task action triggers a fresh
            // fetch.
            Update();
        }

        private void OnIsBusyChanged(object sender, EventArgs e)
        {
            UpdateBusy();
        }

        public void Update(bool loadFromCache = false)
        {
            // Cards are refreshed on the calling thread; the broader project, checklist and task
            // caches are then updated on a thread-pool task that is not awaited.
            CardViewModels.ForEach(vm => vm.Update(loadFromCache));

            Task.Run(() =>
            {
                ProjectCache.Instance.UpdateCaches(loadFromCache, false);
                ProjectCache.Instance.ChecklistFolder.Update(loadFromCache, true, true);
                ProjectCache.Instance.TaskFolder.Update(loadFromCache, true, true);
            });
        }

        public void UpdateBusy()
        {
            // The pull-to-refresh indicator is cleared only once no card is still busy.
            if (!CardViewModels.Exists(vm => vm.IsBusy))
            {
                IsPullingToRefresh = false;
            }

            // The footer uses the earliest LastUpdated among cards that have one, so it shows the
            // age of the stalest data; for example, 10:00 and 10:05 give 10:00, and no values give
            // null.
            DateTime? updated = CardViewModels.Where(x => x.LastUpdated != null).OrderBy(x => x.LastUpdated).FirstOrDefault()?.LastUpdated;
            FooterText = CalbedexUtil.GetUpdatedText(CardViewModels.Exists(cache => cache.IsBusy), updated);
            UpdateTabBadge();
        }

        void ExecutePullToRefresh()
        {
            IsPullingToRefresh = true;
            Update();
        }

        public void UpdateTabBadge()
        {
            // A total of 0 becomes null so the tab badge is cleared; for example, 2 + 0 shows 2,
            // while 0 + 0 shows no badge.
            int? badge = CardViewModels.Sum(vm => vm.BadgeValue);
            Field.Views.ModulesTabbedPage.SetModuleBadge(Views.ModulesTabbedPage.FieldTab.Dashboard, badge == 0 ? null : badge);
        }

        public void UpdateProjectItem(ProjectItem currentProject)
        {
            CurrentProject = currentProject;
            OnPropertyChanged(nameof(ShowFormsCard));
            OnPropertyChanged(nameof(ShowInspectionPlansCard));
            OnPropertyChanged(nameof(ShowTestPlansCard));
            // Refreshes the footer and the tab badge after the project-dependent visibility flags
            // change.
            UpdateBusy();
        }

        public override void DisposeViewModel()
        {
            Connectivity.ConnectivityChanged -= ConnectivityOnConnectivityChanged;
            Outbox<TaskAction>.Instance.Changed -= TaskOutbox_Changed;
            ProjectCache.Instance.TaskConfiguration.CacheChanged -= TaskConfigurationOnCacheChanged;
            // Each card is unsubscribed and then disposed, which lets it drop its own cache and
            // configuration subscriptions.
            CardViewModels?.ForEach(vm =>
            {
                vm.IsBusyChanged -= OnIsBusyChanged;
                vm.DisposeViewModel();
            });
            base.DisposeViewModel();
        }
    }

    /// <summary>
    /// Shared title and detail for dashboard card rows; the subclasses add the identifiers or task
    /// data that each card needs.
    /// </summary>
    public class DashboardItem
    {
        public string Title { get; set; }
        public string Detail { get; set; }
    }

    public class DashboardTaskItem : DashboardItem
    {
        public Color TaskColor { get; set; }
        public TaskCompactItem Task { get; set; }
        public string ModifiedString { get; set; }
    }

    public class DashboardAnnouncementItem : DashboardItem
    {
        public int AnnouncementID { get; set; }
    }

    public class DashboardActivityItem : DashboardItem
    {
        public int ActivityID { get; set; }
    }
}
