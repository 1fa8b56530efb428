/*
 * Shows one activity. The constructor binds the page to an ActivityViewModel and starts a
 * background load, and once it finishes Update runs on the main thread to sync a three-option
 * segmented control to the current status and lay out file attachments in a grid. A status change
 * can come from the segmented control or from a status button, and each one is confirmed with an
 * alert. The one-shot IgnoreNextSegmentedValueChange flag keeps selections set in code from
 * prompting again. Chat pages opened from here can trigger a reload when their roadblocks change,
 * and the page re-raises the view model's status changes through its own StatusChanged event until
 * DisposePage unhooks them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Common.Controls;
using Common.Utilities;
using Field.Controls;
using Field.Service;
using Field.ViewModels;
using MR.Gestures;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Common.Extensions;

namespace Field.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivityPage : ExtendedContentPage {
		/// <summary>
		/// Set as the binding context before InitializeComponent runs, and read for every status
		/// and activity value the page shows.
		/// </summary>
		private readonly ActivityViewModel ViewModel;

		// used to keep the value change handler from reacting when the selection is set in code
		private bool IgnoreNextSegmentedValueChange;

		/// <summary>
		/// OK button has pressed
		/// </summary>
		public event EventHandler OKClicked;

		/// <summary>
		/// Passes on the view model's own sender and args.
		/// </summary>
		public event EventHandler StatusChanged;

		/// <summary>
		/// With isModal an OK toolbar item is added that only raises OKClicked, so closing the page
		/// is left to subscribers. The data load starts on the thread pool and the constructor does
		/// not wait for it.
		/// </summary>
		public ActivityPage(int activityID, bool isModal = false) {
			ViewModel = new ActivityViewModel(activityID) { };
			this.BindingContext = ViewModel;
			this.InitializeComponent();
			this.ViewSelectSegmentedControl.Children = GetSegmentedControlOptions();
			this.ViewSelectSegmentedControl.ValueChanged += ViewSelectSegmentedControl_ValueChanged;
			this.ViewModel.StatusChanged += Status_Changed;
			this.DetailsFrame.TappedCommand = new Command(Details_Clicked);
			if (isModal) {
				ExtendedToolbarItem okButton = new ExtendedToolbarItem {
					Text = L.T("OK"),
					Order = ToolbarItemOrder.Primary,
					Priority = 1,
					Command = new ClickCommand(() => {
						this.OKClicked?.Invoke(this, EventArgs.Empty);
					})
				};

				this.SetToolbarItems(new[] { okButton });
			}
			Task.Run(this.LoadRemoteData);
		}

		/// <summary>
		/// Options come in the order Planned, Started, Finished. Each option ID is the enum
		/// member's name, for example "Started", while Text holds the localized label, so the
		/// change handler can parse the ID back with Enum.TryParse.
		/// </summary>
		private static List<SegmentedControlOption> GetSegmentedControlOptions() {
			List<SegmentedControlOption> controlOptions = new List<SegmentedControlOption>();
			ActivityStatusEnum item = ActivityStatusEnum.Planned;
			controlOptions.Add(new SegmentedControlOption(item.ToString()) {
				Text = L.UT("Planned")
			});

			item = ActivityStatusEnum.Started;
			controlOptions.Add(new SegmentedControlOption(item.ToString()) {
				Text = L.UT("Started")
			});

			item = ActivityStatusEnum.Finished;
			controlOptions.Add(new SegmentedControlOption(item.ToString()) {
				Text = L.UT("Finished")
			});
			return controlOptions;
		}

		/// <summary>
		/// The IsBusy and parse checks run before the flag is read. A confirmed choice is passed to
		/// SetStatus as the parsed status.
		/// </summary>
		private async void ViewSelectSegmentedControl_ValueChanged(object sender, EventArgs e) {
			if (this.IsBusy || !Enum.TryParse(this.ViewSelectSegmentedControl.SelectedOptionID, out ActivityStatusEnum activityStatus)) {
				return;
			}

			// Programmatic selection changes also raise ValueChanged, so this one-shot flag
			// swallows the event they cause. It is cleared only here, so code arms it only for a
			// set that changes the selection and so raises the event.
			if (this.IgnoreNextSegmentedValueChange) {
				this.IgnoreNextSegmentedValueChange = false;
				return;
			}
			if (await this.DisplayAlert(L.T("Are you sure you want to change the status?"), null, L.T("Change"), L.T("Cancel"))) {
				await this.ViewModel.SetStatus(activityStatus);
			}
			else {
				// On cancel the control is put back to the current status; the flag stops that
				// reset from opening a second confirmation, and is set only when the reset changes it.
				this.IgnoreNextSegmentedValueChange = this.ViewSelectSegmentedControl.SelectedOptionID != this.ViewModel.CurrentStatus.ToString();
				this.ViewSelectSegmentedControl.SelectedOptionID = this.ViewModel.CurrentStatus.ToString();
			}
		}

		/// <summary>
		/// Does nothing until overview data has loaded. The attachments grid is rebuilt from
		/// scratch on each call.
		/// </summary>
		public void Update() {
			if (this.ViewModel.ActivityOverviewData == null) { return; }
			// Syncing the control to the loaded status must not ask for confirmation, so the
			// resulting change event, if the selection changes, is skipped.
			this.IgnoreNextSegmentedValueChange = this.ViewSelectSegmentedControl.SelectedOptionID != this.ViewModel.CurrentStatus.ToString();
			this.ViewSelectSegmentedControl.SelectedOptionID = this.ViewModel.CurrentStatus.ToString();
			this.SetAttachments(this.ViewModel.ActivityOverviewData.Files);
		}

		/// <summary>
		/// Called by the constructor through Task.Run and after roadblock changes, so the UI work
		/// is handed to the main thread once the refresh completes.
		/// </summary>
		private async Task LoadRemoteData() {
			await this.ViewModel.RefreshActivityData();
			MainThread.BeginInvokeOnMainThread(Update);
		}

		/// <summary>
		/// Places files row by row, three per row, with every column and row the same star size.
		/// Column definitions are added only for the first three files, so two files give a grid of
		/// two columns. With five files, columns are added at i = 0, 1 and 2 and rows at i = 0 and
		/// 3, and the file at i = 4 lands in column 1, row 1.
		/// </summary>
		private void SetAttachments(List<APP_ActivityFile> files) {
			this.AttachmentsGrid.Children.Clear();
			this.AttachmentsGrid.ColumnDefinitions.Clear();
			this.AttachmentsGrid.RowDefinitions.Clear();

			// The grid is cleared first, so a null or empty list leaves it empty.
			if (files == null || !files.Any()) {
				return;
			}

			const int column_count = 3;
			const float column_width = 1f;
			const float row_height = 1f;
			int i = 0;
			int row_count = 0;

			foreach (APP_ActivityFile file in files) {
				if (i < column_count) {
					this.AttachmentsGrid.ColumnDefinitions.Add(new ColumnDefinition() {
						Width = new GridLength(column_width, GridUnitType.Star),
					});
				}

				if ((i % column_count) == 0) {
					this.AttachmentsGrid.RowDefinitions.Add(new RowDefinition() {
						Height = new GridLength(row_height, GridUnitType.Star),
					});

					row_count++;
				}

				ActivityAttachmentView view = new ActivityAttachmentView(file);
				this.AttachmentsGrid.Children.Add(view, (i % column_count), row_count - 1);

				i++;
			}
		}

		/// <summary>
		/// Passes the loaded overview's BaseData and the activity ID to the base data page.
		/// </summary>
		private async void Details_Clicked() {
			ActivityBaseDataPage page = new ActivityBaseDataPage(this.ViewModel.ActivityOverviewData.BaseData, this.ViewModel.ActivityID);
			await this.Navigation.PushAsyncFixed(page, true);
		}

		/// <summary>
		/// The three chat entry points differ only in the two flags passed to ActivityChatPage.
		/// Each one subscribes to RoadblocksChanged and Popped, and ActivityChatPage_Popped removes
		/// both handlers.
		/// </summary>
		private async void LogsAndMessages_Clicked(object sender, EventArgs args) {
			ActivityChatPage newPage = new ActivityChatPage(this.ViewModel.ActivityID, false, false);
			newPage.RoadblocksChanged += this.ActivityChatPage_RoadblocksChanged;
			newPage.Popped += this.ActivityChatPage_Popped;
			await this.Navigation.PushAsyncFixed(newPage, true);
		}

		private async void Roadblock_Clicked(object sender, EventArgs e) {
			ActivityChatPage newPage = new ActivityChatPage(this.ViewModel.ActivityID, false, true);
			newPage.RoadblocksChanged += this.ActivityChatPage_RoadblocksChanged;
			newPage.Popped += this.ActivityChatPage_Popped;
			await this.Navigation.PushAsyncFixed(newPage, true);
		}

		private async void NewMessage_Clicked(object sender, EventArgs e) {
			ActivityChatPage newPage = new ActivityChatPage(this.ViewModel.ActivityID, true, false);
			newPage.RoadblocksChanged += this.ActivityChatPage_RoadblocksChanged;
			newPage.Popped += this.ActivityChatPage_Popped;
			await this.Navigation.PushAsyncFixed(newPage, true);
		}

		/// <summary>
		/// Once the chat page is popped its events stop holding delegates that point back to this
		/// page.
		/// </summary>
		private void ActivityChatPage_Popped(object sender, EventArgs e) {
			ActivityChatPage page = (ActivityChatPage)sender;
			page.RoadblocksChanged -= this.ActivityChatPage_RoadblocksChanged;
			page.Popped -= this.ActivityChatPage_Popped;
		}

		/// <summary>
		/// Any roadblock change reloads the whole activity, which then runs Update again.
		/// </summary>
		private async void ActivityChatPage_RoadblocksChanged(object sender, EventArgs e) {
			await this.LoadRemoteData();
		}

		/// <summary>
		/// The control is moved to NextStatus with the flag armed, and SetStatus is then called
		/// with no argument, so the view model picks the target.
		/// </summary>
		private async void StatusButton_Clicked(object sender, EventArgs e) {
			if (await this.DisplayAlert(L.T("Are you sure you want to change status?"), null, L.T("Change"), L.T("Cancel"))) {
				this.IgnoreNextSegmentedValueChange = this.ViewSelectSegmentedControl.SelectedOptionID != this.ViewModel.NextStatus.ToString();
				// The segmented control is moved to the next status before the view model is asked
				// to change it, with the flag set, if it moves, so the move does not prompt again.
				this.ViewSelectSegmentedControl.SelectedOptionID = this.ViewModel.NextStatus.ToString();
				await this.ViewModel.SetStatus();
			}
		}

		/// <summary>
		/// The tapped item comes from the sender's BindingContext, and the navigation is not
		/// awaited.
		/// </summary>
		private void ActivityOverviewControlPlanItem_OnItemSelected(object sender, EventArgs e) {
			APP_ActivityControlPlanItem item = ((APP_ActivityControlPlanItem)((BindableObject)sender)?.BindingContext);
			ControlPlanRegistrationListPage newPage = new ControlPlanRegistrationListPage(item.ControlPlanItemID);
			this.Navigation.PushAsyncFixed(newPage, true);
		}

		/// <summary>
		/// Opens the chat for one roadblock. This page is not subscribed to RoadblocksChanged, so
		/// no reload follows.
		/// </summary>
		private void ActivityOverviewRoadblockItem_OnItemSelected(object sender, EventArgs e) {
			APP_ActivityRoadBlockItem item = ((APP_ActivityRoadBlockItem)((BindableObject)sender)?.BindingContext);
			ActivityChatPage newPage = new ActivityChatPage(this.ViewModel.ActivityID, item.ProjectLevelID, item.ID);
			this.Navigation.PushAsyncFixed(newPage, true);
		}

		private void Status_Changed(object sender, EventArgs e) {
			this.StatusChanged?.Invoke(sender, e);
		}

		/// <summary>
		/// After this the view model's status changes no longer reach StatusChanged subscribers.
		/// </summary>
		public override void DisposePage() {
			base.DisposePage();
			this.ViewModel.StatusChanged -= Status_Changed;
		}
	}
}
