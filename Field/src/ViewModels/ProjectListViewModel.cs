/*
 * Drives a project list screen from the shared project list cache. The constructor subscribes to
 * the cache's change and failure events, each change rebuilds the grouped items, and the no-data
 * status is refreshed after every update request, change or failure. Update only asks the cache to
 * load, and results arrive later through those events. DisposeViewModel must be called to unhook
 * the handlers, or the cache singleton keeps a reference to this view model.
 */
using Field.Service;
using System;
using System.Linq;
using Xamarin.Forms;
using Field.Services;
using static Field.Services.WS;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Common.Utilities;
using Field.Models;
using Field.Caching;
using Common.ViewModels;

namespace Field.ViewModels
{
	public class ProjectListViewModel : ViewModelSearchable<ProjectListItem>
	{
		public ICommand AddCommand { get; private set; }
		public event EventHandler AddClicked;

		/// <summary>
		/// Favorite and plain project items whose ID equals this are marked selected in UpdateList;
		/// null marks none, and invitation items are never marked.
		/// </summary>
		public readonly int? SelectedProjectID;

		public ProjectListViewModel(int? selectedProjectID = null)
		{
			SelectedProjectID = selectedProjectID;

			PageTitle = ProductSettings.IsFreeBIM ? "Calbedex BIM Viewer" : L.T("Projects");

			if (!string.IsNullOrWhiteSpace(Common.Models.UserData.EndPoint))
				PageTitle += " (" + Common.Models.UserData.EndPoint + ")";

			PullToRefreshCommand = new ClickCommand(ExecutePullToRefresh);
			RefreshCommand = new ClickCommand(() => Update(false));
			AddCommand = new ClickCommand(x =>
			{
				AddClicked?.Invoke(this, EventArgs.Empty);
			});
			UserCache.Instance.ProjectListCache.CacheChanged += Cache_CacheChanged;
			UserCache.Instance.ProjectListCache.Failed += ProjectListCache_Failed;
			GroupItems = true;
		}

		public override void DisposeViewModel()
		{
			UserCache.Instance.ProjectListCache.CacheChanged -= Cache_CacheChanged;
			UserCache.Instance.ProjectListCache.Failed -= ProjectListCache_Failed;
		}

		private void ProjectListCache_Failed(object sender, object e)
		{
			UpdateStatus();
		}

		void ExecutePullToRefresh()
		{
			IsPullingToRefresh = true;
			Update(false);
		}

		public void Update(bool loadFromCache)
		{
			// Returns early while IsBusy is set, so a refresh during a running load starts no
			// second cache update from here.
			if (IsBusy)
				return;

			// Both refresh commands pass false, so they always bypass loading from the cache.
			UserCache.Instance.ProjectListCache.Update(loadFromCache);
			UpdateStatus();
		}

		void Cache_CacheChanged(object sender, object e)
		{
			UpdateList();
			UpdateStatus();
		}

		public void UpdateList()
		{
			// Each entry lands in one group: Invitations comes from its own list, projects flagged
			// as invitations are kept out of the other two, and IsFavorited splits the rest.
			ItemGroup invitationGroup = new ItemGroup { Name = L.T("Invitations") };
			ItemGroup favoriteGroup = new ItemGroup { Name = L.T("Favorites") };
			ItemGroup projectGroup = new ItemGroup { Name = L.T("Projects") };

			foreach (var x in UserCache.Instance.ProjectListCache.Invitations)
				invitationGroup.Add(new ProjectListItem(x, true));

			foreach (var x in UserCache.Instance.ProjectListCache.Projects.Where(x => x.IsFavorited && !x.IsInvitation))
				favoriteGroup.Add(new ProjectListItem(x, false) { IsSelected = x.ID == SelectedProjectID });

			foreach (var x in UserCache.Instance.ProjectListCache.Projects.Where(x => !x.IsFavorited && !x.IsInvitation))
				projectGroup.Add(new ProjectListItem(x, false) { IsSelected = x.ID == SelectedProjectID });

			ObservableCollection<ItemGroup> groups = new ObservableCollection<ItemGroup>();

			// Empty groups are left out, so with no favorites the Favorites heading does not
			// appear.
			if (invitationGroup.Any())
				groups.Add(invitationGroup);

			if (favoriteGroup.Any())
				groups.Add(favoriteGroup);

			if (projectGroup.Any())
				groups.Add(projectGroup);

			// The finished collection is assigned on the UI thread in one step, so bindings never
			// see a half-built list.
			Device.BeginInvokeOnMainThread(() =>
			{
				GroupedItems = groups;
			});
		}

		void UpdateStatus()
		{
			base.UpdateNoDataWithDefaultBehaviour(UserCache.Instance.ProjectListCache, 
			                                      L.T("No projects"), 
			                                      L.T("You have not been assigned to any projects yet."));
		}

		protected override string GetOrderByString(ProjectListItem item)
		{
			return item.Name;
		}

		protected override bool IncludeItem(string searchString, ProjectListItem item)
		{
			return CalbedexUtil.ContainsWords(searchString, item.Name);
		}

		public void AcceptInvitation(Action<bool> callback)
		{
			// The callback gets false from the first handler and true from the second, and may be
			// null.
			WS.Field.BeginAcceptInvitation(
				(e, x) => { callback?.Invoke(false); },
				(r) => { callback?.Invoke(true); });
		}

		public void RejectInvitation(Action<bool> callback)
		{
			WS.Field.BeginRejectInvitation(
				(e, x) => { callback?.Invoke(false); },
				(r) => { callback?.Invoke(true); });
		}

		public ContentPage GetFreeBimPage()
		{
			// Calls Bim.Update(true) before the drawing page is built from the current project
			// settings in FreeBim mode.
			ProjectCache.Instance.Bim.Update(true);
			return new Views.DrawingPage(BimSelection.From(ProjectCache.Instance.Settings), Mode.FreeBim);
		}
	}
}
