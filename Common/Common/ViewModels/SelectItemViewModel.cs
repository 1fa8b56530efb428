using Common.Controls;
using Common.Utilities;

namespace Common.ViewModels
{
    /// <summary>
    /// The view model of a list of list items to pick from (SelectItemPage, SelectItemPopupPage),
    /// with a status line for loading and errors and a footer text.
    /// </summary>
    public class SelectItemViewModel : ViewModelSearchable<ListItem>
    {
        private string tableFooterText;

        public SelectItemViewModel()
        {
            OrderBy = SortType.Alphabetically;
        }

        public string TableFooterText
        {
            get => tableFooterText;
            set
            {
                tableFooterText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shows the list as loading (while it is still empty) or as loaded; a loaded empty list
        /// shows the no-data text.
        /// </summary>
        public void UpdateStatus(bool isLoading = true)
        {
            NoData = GetItemCount() == 0;
            IsBusy = isLoading && NoData;
            if (!isLoading)
            {
                IsPullingToRefresh = false;
            }

            SetStatusChanged();
        }

        /// <summary>
        /// Shows an error in place of the list; without a title a generic one is used.
        /// </summary>
        public void ShowErrorStatus(string title = null, string detail = null)
        {
            IsBusy = false;
            IsPullingToRefresh = false;
            NoData = true;
            NoDataText = title ?? L.T("An error occurred");
            NoDataDetail = detail;
            SetStatusChanged();
        }
    }
}
