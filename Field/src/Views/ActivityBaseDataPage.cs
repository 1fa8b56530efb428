/*
 * Shows one activity's base data as bold label and value rows inside a pull-to-refresh scroll
 * view, all built in code. The constructor creates the view model and binds the refresh view and a
 * no-data label to it by property name. The page then draws the rows once, and redraws them on the
 * main thread each time the view model's IsPullingToRefresh turns false. DisposePage removes the
 * PropertyChanged handler; until it is called, the view model keeps a reference to the page.
 */
using System.ComponentModel;
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;
using Field.Service;
using Field.ViewModels;
using Xamarin.Forms;

namespace Field.Views
{
    /// <summary>
    /// The base data of an activity (type, zone, floor, condition, work package, workflow, stage)
    /// as label/value rows. Pull to refresh reloads them.
    /// </summary>
    public class ActivityBaseDataPage : ExtendedContentPage
    {
        private readonly ActivityBaseDataViewModel ViewModel;
        private readonly StackLayout Rows;

        public ActivityBaseDataPage(APP_ActivityBaseData baseData, int activityID)
        {
            ViewModel = new ActivityBaseDataViewModel(baseData, activityID) { PageTitle = L.T("Details") };
            SetViewModel(ViewModel);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            Rows = new StackLayout { Padding = new Thickness(15), Spacing = 10 };

            var noDataLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            noDataLabel.SetBinding(Label.TextProperty, nameof(ViewModelBase.NoDataText));
            noDataLabel.SetBinding(IsVisibleProperty, nameof(ViewModelBase.ShowNoData));

            var refreshView = new RefreshView
            {
                Content = new ScrollView { Content = new StackLayout { Children = { noDataLabel, Rows } } }
            };
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(ViewModelBase.PullToRefreshCommand));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(ViewModelBase.IsPullingToRefresh));
            Content = refreshView;

            // This draws the rows once from the view model's current data; every later redraw
            // comes only from the PropertyChanged handler.
            ShowBaseData();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A finished reload clears IsPullingToRefresh; the rows then show what it loaded.
            if (e.PropertyName == nameof(ViewModelBase.IsPullingToRefresh) && !ViewModel.IsPullingToRefresh)
            {
                Device.BeginInvokeOnMainThread(ShowBaseData);
            }
        }

        private void ShowBaseData()
        {
            // Clearing first stops a redraw from appending a second set of rows. If the data is
            // null, the page is left with no rows at all, and only the bound no-data label can
            // show anything.
            Rows.Children.Clear();
            var data = ViewModel.ActivityBaseData;
            if (data == null)
            {
                return;
            }

            AddRow(L.T("Activity type"), data.ActivityType);
            AddRow(L.T("Zone"), data.ZoneName);
            AddRow(L.T("Floor"), data.Floor);
            // Condition's ToString text also goes through L.T, so its displayed wording comes from
            // the same translation lookup as the labels.
            AddRow(L.T("Condition"), L.T(data.Condition.ToString()));
            AddRow(L.T("Work package"), data.WorkPackage);
            AddRow(L.T("Workflow"), data.Workflow);
            AddRow(L.T("Stage"), data.StageIndex.ToString());
        }

        private void AddRow(string label, string value)
        {
            // A null or empty value shows as a dash, so every row keeps both its label line and
            // its value line.
            Rows.Children.Add(new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new Label { Text = label, FontAttributes = FontAttributes.Bold },
                    new Label { Text = string.IsNullOrEmpty(value) ? "-" : value }
                }
            });
        }

        public override void DisposePage()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.DisposePage();
        }
    }
}
