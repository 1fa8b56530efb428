/*
 * Shows a task report and the toolbar actions around it. The constructor subscribes to the view
 * model's events and then asks it to load from cache. Each ReportReady stores the report, renders
 * it on the main thread, rebuilds the toolbar and scrolls to the bottom the first time. A rotation
 * after the first render re-renders the stored report. The toolbar actions check for internet and
 * then push a page or popup. Each action's handlers detach themselves when that page finishes, and
 * the report is reloaded without cache where a reply may have been added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Controls;
using Common.Controls.FAB;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.Views;
using Field.Controls.Report;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using Field.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Image = Xamarin.Forms.Image;

namespace Field.Views
{
    public partial class ReportPage : ExtendedContentPage
	{
        #region Properties

        /// <summary>
        /// Public so callers can reach the same view model the page is bound to.
        /// </summary>
        public ReportViewModel ViewModel;
        /// <summary>
        /// Holds the last report from ReportReady. It is null until the first one arrives, and
        /// rotation and checklist sends re-render from it.
        /// </summary>
        private Report CachedReport;
        /// <summary>
        /// Written only inside SetupUI. OnSizeAllocated redraws only once this is set to something
        /// other than Unknown.
        /// </summary>
        private Common.Views.ScreenOrientation CurrentScreenOrientation;

        /// <summary>
        /// Raised by the OK toolbar item, which exists only when the view model is modal.
        /// </summary>
        public event EventHandler OKClicked;

        #endregion

        #region Constructor

        public ReportPage (ReportViewModel viewModel)
		{
			CalbedexUtil.AppRater.ReportOpened();

            ViewModel = viewModel;
            this.SetViewModel(viewModel);
            this.InitializeComponent();

            // Handlers are attached before Update is called, so a ReportReady raised during the
            // cached load still reaches this page.
            ViewModel.ReportReady += ViewModel_ReportReady;
            ViewModel.ReplyClicked += ViewModel_ReplyClicked;

            // The first load may come from cache. Later refreshes after sending a reminder or
            // request pass false to fetch fresh data.
            ViewModel.Update(loadFromCache: true);

            // Builds the toolbar from the state known now. ViewModel_ReportReady rebuilds it,
            // since Task may be null before the report arrives.
            SetupToolbarItems();
        }

        #endregion

        #region Public

        /// <summary>
        /// Releases the images tagged by ReportView and detaches both view model handlers, so the
        /// view model no longer calls into a disposed page.
        /// </summary>
        public override void DisposePage()
        {
            CachedImage.DisposeImagesWithTag(ReportView.ReportViewImages);
            ViewModel.ReportReady -= ViewModel_ReportReady;
            ViewModel.ReplyClicked -= ViewModel_ReplyClicked;
        }

        #endregion

        #region Overrides

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Equal width and height count as portrait.
            var orientation = width > height ? Common.Views.ScreenOrientation.Landscape : Common.Views.ScreenOrientation.Portrait;
            // Skips layouts before the first SetupUI and layouts that keep the same orientation.
            // This method does not update CurrentScreenOrientation; SetupUI does.
            if (CurrentScreenOrientation != Common.Views.ScreenOrientation.Unknown && CurrentScreenOrientation != orientation)
            {
                // User rotated screen after we had first shown the UI, redraw as necessary
                SetupUI(CachedReport);
            }
        }

        #endregion

        #region Private

        private async void ShowTaskReminderPage()
        {
            // Check for internet
            if (!Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                await DisplayAlert(L.T("No connection"),
                    L.T("You must be online to send a reminder."),
                    L.T("OK"));
                return;
            }

            // Push page
            var page = new TaskReminderPage(ViewModel.TaskID);
            // Declared before popPage is built so the closure can unsubscribe the same delegate
            // instances that are attached below.
            EventHandler<bool> onSent = null;
            EventHandler onCancelled = null;
            Action popPage = () =>
            {
                page.Sent -= onSent;
                page.Cancelled -= onCancelled;
                // Closes the modal through the pushed page's own navigation, after both handlers
                // are detached so a second event cannot pop twice.
                page.Navigation.PopModalAsyncFixed(true);
            };
            onCancelled += (object sender, EventArgs args) => { popPage(); };
            onSent += (object sender, bool logToTask) =>
            {
                popPage();

                // The reply is reloaded only when the reminder page reports it was logged to the
                // task.
                if (logToTask)
                {
                    ViewModel.Update(loadFromCache: false); // Refresh to see reply task in report
                }
            };
            page.Sent += onSent;
            page.Cancelled += onCancelled;
            await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
        }

        private async void ShowRequestExternalInputPopup()
        {
            // Check for internet
            if (!Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                await DisplayAlert(L.T("No connection"),
                    L.T("You must be online to send a request."),
                    L.T("OK"));
                return;
            }

            // Push page
            var page = new TaskRequestExternalInputPopupPage(ViewModel.TaskID);
            EventHandler onSent = null;
            EventHandler onCancelled = null;
            // Detaches both handlers first, then closes every open popup, not just this one.
            Action popPage = () =>
            {
                page.Sent -= onSent;
                page.Cancelled -= onCancelled;
                Navigation.PopAllPopupAsyncFixed(true);
            };
            onCancelled += (object sender, EventArgs args) => { popPage(); };
            onSent += (o, e) =>
            {
                popPage();
                // Unlike the reminder flow, any successful send triggers a reload without cache.
                ViewModel.Update(loadFromCache: false); // Refresh to see reply task in report
            };
            page.Sent += onSent;
            page.Cancelled += onCancelled;
            await Navigation.PushPopupAsyncFixed(page);
        }

        private async void ShowDownloadReportPage()
        {
            // Check for internet
            if (!Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                await DisplayAlert(L.T("No connection"),
                    L.T("You must be online to download the report."),
                    L.T("OK"));
                return;
            }

            var popup = new PrintTaskPopupPage();
            // Closes the settings popup before pushing the viewer. The URL is passed as a lambda,
            // so it is built from the chosen settings when the viewer asks for it.
            popup.PrintSettingsSelected += async (object sender, PrintTaskSettings settings) => 
            {
                // Close popup
                await Navigation.PopPopupAsyncFixed(true);

                // Push report download page
                var page = PDFViewerPage.GetPage(() => ViewModel.GetPDFReportURL(settings),
                                                 ViewModel.Task.IdentificationField,
                                                 downloadOnly: true);

                await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
            };

            await Navigation.PushPopupAsyncFixed(popup);
        }

        private void ViewModel_ReplyClicked(object sender, EventArgs e)
        {
            TaskUtilities.PerformTaskAction(this, ViewModel.Task);
        }

        private void ViewModel_ReportReady(object sender, Report report)
        {
            // Stored before rendering so rotation and checklist callbacks can redraw the same
            // report later.
            CachedReport = report;
            SetupUI(report);

            // Posted after SetupUI's own main-thread render, so the toolbar reflects the loaded
            // Task and the scroll targets rendered children.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetupToolbarItems();
                ScrollToBottom();
            });
        }


        /// <summary>
        /// Stays true until a scroll actually happens. If the report rendered no children, a later
        /// report still gets the initial scroll.
        /// </summary>
        bool IsFirstTimeLoading = true;
        private async void ScrollToBottom()
        {
            // scroll to bottom the first time only
            var lastReportItem = MyReport.Children.LastOrDefault();
            if (IsFirstTimeLoading && lastReportItem != null)
            {
                // Scrolls without animation so the last item is shown at once.
                await ReportScrollView.ScrollToAsync(lastReportItem, 
                                                     Xamarin.Forms.ScrollToPosition.End,
                                                     false);
                IsFirstTimeLoading = false;
            }
        }

       /// <summary>
       /// Runs on the main thread and records the orientation the report was drawn for. Selection,
       /// host page and checklist callback are set before Render so the rendered items can use
       /// them.
       /// </summary>
       private void SetupUI(Report report)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                CurrentScreenOrientation = this.Width > this.Height ? Common.Views.ScreenOrientation.Landscape : Common.Views.ScreenOrientation.Portrait;
                this.MyReport.Selection = ViewModel.Selection;
                this.MyReport.ParentPage = this;
                this.MyReport.SendChecklistItemClick = SendChecklistItemClick;
                this.MyReport.Render(report);
            });
        }

        private void SendChecklistItemClick(SendChecklistItem item)
        {
            // Pushes nothing if the view model returns null or a page that is not an IComposePage.
            var pageToPush = ViewModel.GetSendChecklistPage(item) as IComposePage;
            if (pageToPush != null)
            {
                // After a registration is sent, the stored report is re-rendered rather than
                // reloaded.
                pageToPush.RegistrationSentCallback = (RegistrationSentResult r) =>
                {
                    // refresh report page UI
                    SetupUI(CachedReport);
                };
                Navigation.PushModalAsync(new ExtendedNavigationPage(pageToPush as Page));
            }
        }

        /// <summary>
        /// Rebuilds the whole item list on every call. Download is always added. Reminder and
        /// request input are added only when Task is set and TaskUtilities allows them.
        /// </summary>
        private void SetupToolbarItems()
        {
            var items = new List<ExtendedToolbarItem>();

            // OK button
            if (ViewModel.IsModal)
            {
                items.Add(new ExtendedToolbarItem
                {
                    Text = L.T("OK"),
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1,
                    Command = new ClickCommand(() => {
                        OKClicked?.Invoke(this, EventArgs.Empty);
                    })
                });
            }

            // Download button
            var downloadItem = new ExtendedToolbarItem
            {
                Text = L.T("Download PDF"),
                Icon = "Download.png",
                Order = ToolbarItemOrder.Secondary,
                Priority = 1,
                Command = new ClickCommand(() =>
                {
                    ShowDownloadReportPage();
                }),
                DisabledText = L.T("Report is not ready"),
            };

            // Send reminder button
            var reminderItem = new ExtendedToolbarItem
            {
                Text = L.T("Send reminder"),
                Icon = "Bell.png",
                Order = ToolbarItemOrder.Secondary,
                Priority = 2,
                Command = new ClickCommand(() =>
                {
                    ShowTaskReminderPage();
                }),
                DisabledText = L.T("Report is not ready"),
            };

            // Request input
            var requestInputItem = new ExtendedToolbarItem
            {
                Text = L.T("Request input"),
                Order = ToolbarItemOrder.Secondary,
                Priority = 3,
                Command = new ClickCommand(() =>
                {
                    ShowRequestExternalInputPopup();
                }),
                DisabledText = L.T("Report is not ready"),
            };

            // The three action items take their enabled state from IsMoreButtonEnabled by property
            // name, so they follow that property while it changes.
            downloadItem.SetBinding(ExtendedToolbarItem.IsEnabledProperty, nameof(ReportViewModel.IsMoreButtonEnabled));
            reminderItem.SetBinding(ExtendedToolbarItem.IsEnabledProperty, nameof(ReportViewModel.IsMoreButtonEnabled));
            requestInputItem.SetBinding(ExtendedToolbarItem.IsEnabledProperty, nameof(ReportViewModel.IsMoreButtonEnabled));

            items.Add(downloadItem);

            if (ViewModel.Task != null)
            {
                if (TaskUtilities.CanShowSendReminder(ViewModel.Task))
                {
                    items.Add(reminderItem);
                }

                if (TaskUtilities.CanShowRequestExternalInput(ViewModel.Task))
                {
                    items.Add(requestInputItem);
                }
            }

            // Replaces the page's toolbar with the list built above.
            SetToolbarItems(items);
        }

        #endregion


        #region ToString

        public override string ToString()
		{
			// Appends the view model's string form to the page's default one.
			return string.Format("{0} {1}", base.ToString(), ViewModel);
		}

		#endregion
    }
}
