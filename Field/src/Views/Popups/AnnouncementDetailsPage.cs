/*
 * Shows a single announcement in a popup, built either from an announcement object already in hand
 * or from an ID. Both public constructors only create the view model and pass it to the private
 * one, which builds all the views. Every label is bound by property name to that view model, so
 * the view model alone decides what shows: the details while ShowData is set, a spinner while
 * loading, or the no-data texts. The Close button pops the popup itself.
 */
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Field.Service;
using Field.ViewModels.Popups;
using Xamarin.Forms;

namespace Field.Views.Popups
{
    /// <summary>
    /// One announcement in a popup: title, date, text, and a note when it has expired.
    /// </summary>
    public class AnnouncementDetailsPage : ExtendedPopupPage
    {
        private readonly AnnouncementDetailsViewModel ViewModel;

        /// <summary> An announcement at hand. </summary>
        public AnnouncementDetailsPage(APP_Announcement announcement) : this(new AnnouncementDetailsViewModel(announcement))
        {
        }

        /// <summary> An announcement fetched from the server by its ID. </summary>
        public AnnouncementDetailsPage(int announcementID) : this(new AnnouncementDetailsViewModel(announcementID))
        {
        }

        private AnnouncementDetailsPage(AnnouncementDetailsViewModel viewModel)
        {
            ViewModel = viewModel;
            SetViewModel(ViewModel);
            // The page title follows the announcement title, so it changes whenever the view model
            // updates Title.
            this.SetBinding(TitleProperty, nameof(AnnouncementDetailsViewModel.Title));

            var titleLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 18 };
            titleLabel.SetBinding(Label.TextProperty, nameof(AnnouncementDetailsViewModel.Title));

            var createdLabel = new Label { TextColor = Color.Gray };
            createdLabel.SetBinding(Label.TextProperty, nameof(AnnouncementDetailsViewModel.CreatedString));

            var inactiveLabel = new Label { TextColor = Color.Orange };
            inactiveLabel.SetBinding(Label.TextProperty, nameof(AnnouncementDetailsViewModel.InactiveText));
            // Text and visibility are bound separately, so the expiry note stays hidden while
            // IsInactive is false even if InactiveText holds text.
            inactiveLabel.SetBinding(IsVisibleProperty, nameof(AnnouncementDetailsViewModel.IsInactive));

            var descriptionLabel = new Label();
            // Bound to FormattedText rather than Text, so the description arrives with its own
            // formatting spans.
            descriptionLabel.SetBinding(Label.FormattedTextProperty, nameof(AnnouncementDetailsViewModel.Description));

            var details = new StackLayout { Spacing = 8, Children = { titleLabel, createdLabel, inactiveLabel, descriptionLabel } };
            // The whole details block hides as one while ShowData is false, leaving only the
            // spinner or the no-data texts.
            details.SetBinding(IsVisibleProperty, nameof(ViewModelBase.ShowData));

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ViewModelBase.ShowActivityIndicator));
            busyIndicator.SetBinding(IsVisibleProperty, nameof(ViewModelBase.ShowActivityIndicator));

            var noDataLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            noDataLabel.SetBinding(Label.TextProperty, nameof(ViewModelBase.NoDataText));
            noDataLabel.SetBinding(IsVisibleProperty, nameof(ViewModelBase.ShowNoData));

            var noDataDetailLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Gray };
            noDataDetailLabel.SetBinding(Label.TextProperty, nameof(ViewModelBase.NoDataDetail));
            // Both no-data labels share ShowNoData, so they appear and disappear together.
            noDataDetailLabel.SetBinding(IsVisibleProperty, nameof(ViewModelBase.ShowNoData));

            var closeButton = new Button { Text = L.T("Close") };
            // Closing pops this popup directly and raises no event, so callers are not told when
            // it closes.
            closeButton.Clicked += (s, e) => Navigation.PopPopupAsyncFixed();

            // Only the details scroll; the spinner, no-data labels and Close button stay below
            // them inside the frame.
            Content = new Frame
            {
                Margin = new Thickness(20, 60),
                Padding = new Thickness(15),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children =
                    {
                        new ScrollView { Content = details },
                        busyIndicator,
                        noDataLabel,
                        noDataDetailLabel,
                        closeButton
                    }
                }
            };
        }
    }
}
