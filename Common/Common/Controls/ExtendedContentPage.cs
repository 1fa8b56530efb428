using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// The app's content page: it binds to a view model (SetViewModel), raises Popped once it has
    /// left the app's navigation and then disposes itself and its view model (DisposePage).
    /// </summary>
    public class ExtendedContentPage : ContentPage
    {
        private ViewModelBase viewModel;
        private Task<string> actionSheet;
        private string analyticsViewName;
        private bool popped;

        /// <summary>
        /// Raised once, when the page has been popped (or otherwise removed) from the app's navigation.
        /// </summary>
        public event EventHandler Popped;

        /// <summary>
        /// Binds the page to the view model: its PageTitle becomes the title, and its alerts are
        /// shown on this page. The view model is disposed with the page.
        /// </summary>
        public void SetViewModel(ViewModelBase viewModel)
        {
            this.viewModel = viewModel;
            BindingContext = viewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.Navigation.Page = this;
            if (viewModel.PageTitle != null || Title == null)
            {
                SetBinding(TitleProperty, new Binding(nameof(ViewModelBase.PageTitle)) { TargetNullValue = Title });
            }
        }

        public void SetToolbarItems(params ExtendedToolbarItem[] items)
        {
            SetToolbarItems((IEnumerable<ExtendedToolbarItem>)items);
        }

        /// <summary>
        /// Replaces the toolbar items.
        /// </summary>
        public void SetToolbarItems(IEnumerable<ExtendedToolbarItem> items)
        {
            ToolbarItems.Clear();
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                if (item != null)
                {
                    ToolbarItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Makes the title in the navigation bar tappable, running the command.
        /// </summary>
        public void SetToolbarTitleCommand(ICommand command)
        {
            var title = new Label { VerticalTextAlignment = TextAlignment.Center };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            title.GestureRecognizers.Add(new TapGestureRecognizer { Command = command });
            NavigationPage.SetTitleView(this, title);
        }

        /// <summary>
        /// The name the page is tracked by when it appears.
        /// </summary>
        public void SetAnalyticsViewName(string name)
        {
            analyticsViewName = name;
        }

        /// <summary>
        /// An action sheet that is shown once: asking again while one is open gets the open one's answer.
        /// </summary>
        public Task<string> DisplayActionSheetFixed(string title, string cancel, string destruction, params string[] buttons)
        {
            if (actionSheet != null && !actionSheet.IsCompleted)
            {
                return actionSheet;
            }

            actionSheet = Device.IsInvokeRequired
                ? Device.InvokeOnMainThreadAsync(() => DisplayActionSheet(title, cancel, destruction, buttons))
                : DisplayActionSheet(title, cancel, destruction, buttons);
            return actionSheet;
        }

        /// <summary>
        /// Releases what the page holds on to; the base disposes the view model given to
        /// SetViewModel. Called once the page has been popped.
        /// </summary>
        public virtual void DisposePage()
        {
            viewModel?.DisposeOnce();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            popped = false;
            Analytics.TrackEvent("Page", "Shown", analyticsViewName ?? GetType().Name);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The navigation that hides the page finishes first; then it is known whether the
            // page is gone or only covered.
            Device.BeginInvokeOnMainThread(CheckPopped);
        }

        /// <summary>
        /// Raises Popped and disposes the page if it is no longer in the app's navigation.
        /// </summary>
        internal void CheckPopped()
        {
            if (popped || this.IsInApp())
            {
                return;
            }

            popped = true;
            Popped?.Invoke(this, EventArgs.Empty);
            DisposePage();
        }
    }
}
