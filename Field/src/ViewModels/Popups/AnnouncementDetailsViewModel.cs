/*
 * Fills a popup's title, description, creation text and expired flag from an announcement, either
 * from an object passed in or by fetching it by ID. The ID path starts in a busy, no-data state
 * and then runs the same SetDataFromAnnouncement that the object constructor uses. When nothing
 * arrives, it chooses the NoDataText and NoDataDetail to show instead. Every setter raises
 * OnPropertyChanged so that bound controls refresh.
 */
using System;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using Field.Service;
using Field.Services;
using Field.Utilities;
using Xamarin.Forms;

namespace Field.ViewModels.Popups
{
    public class AnnouncementDetailsViewModel : ViewModelBase
    {
        private string _CreatedString;

        public string CreatedString
        {
            get => _CreatedString;

            set
            {
                _CreatedString = value;
                OnPropertyChanged(nameof(CreatedString));
            }
        }

        private FormattedString _Description;

        public FormattedString Description
        {
            get => _Description;

            set
            {
                _Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private string _Title;

        public string Title
        {
            get => _Title;

            set
            {
                _Title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private bool _IsInactive;

        public bool IsInactive
        {
            get => _IsInactive;

            set
            {
                _IsInactive = value;
                OnPropertyChanged(nameof(IsInactive));
            }
        }

        public string InactiveText => L.T("The announcement has expired");

        public AnnouncementDetailsViewModel(APP_Announcement announcement)
        {
            SetDataFromAnnouncement(announcement);
        }

        /// <summary>
        /// NoData and IsBusy are set before the fetch starts. The constructor returns without
        /// waiting for the fetch, so the view first shows the busy, empty state.
        /// </summary>
        public AnnouncementDetailsViewModel(int announcementID)
        {
            NoData = true;
            IsBusy = true;
            SetDataFromRemoteAnnouncement(announcementID);
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Exceptions from the fetch are caught
        /// inside, and completion is signalled only through IsBusy and SetStatusChanged.
        /// </summary>
        async void SetDataFromRemoteAnnouncement(int announcementID)
        {
            var isConnectivityError = false;
            // The error text is set first so that it stays in place if the call throws. A
            // successful fetch leaves the text alone but clears NoData.
            NoDataText = L.T("An error occurred");
            try
            {
                var announcement = (await WS.Field.GetAnnouncementAsync(announcementID)).Value;
                if (announcement != null)
                {
                    SetDataFromAnnouncement(announcement);
                }
                else
                {
                    // A null value from the service is treated as a deleted announcement rather
                    // than as an error.
                    NoDataText = L.T("The announcement has been deleted");
                }
            }
            catch (Exception e)
            {
                isConnectivityError = CalbedexUtil.IsInternetConnectivityError(e.Message);
            }

            // The connectivity detail is added whenever the device reports no internet at this
            // point, whatever the fetch returned.
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable() || isConnectivityError)
            {
                NoDataDetail = L.T("No connection");
            }

            IsBusy = false;
            SetStatusChanged();
        }

        void SetDataFromAnnouncement(APP_Announcement announcement)
        {
            Title = announcement.Title;
            // The raw description goes through GetLabelParsedForUrls, and only the resulting
            // FormattedText is kept.
            Description = ChecklistUtilities.GetLabelParsedForUrls(announcement.Description).FormattedText;
            CreatedString = announcement.CreatedString;
            IsInactive = !announcement.IsActive;
            // Clearing NoData here marks success for both constructors.
            NoData = false;
        }
    }
}
