using System;
using System.Windows.Input;
using Common.Extensions;
using Common.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// The app's popup: the back button closes it (unless CloseWhenBackButtonIsClicked is off), and
    /// it raises Popped once it has left the popup stack, then disposes itself and its view model.
    /// </summary>
    public class ExtendedPopupPage : PopupPage
    {
        public static readonly BindableProperty CloseWhenBackButtonIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackButtonIsClicked), typeof(bool), typeof(ExtendedPopupPage), true);

        private ViewModelBase viewModel;
        private bool popped;

        /// <summary>
        /// Raised once, when the popup has been removed from the popup stack.
        /// </summary>
        public event EventHandler Popped;

        public bool CloseWhenBackButtonIsClicked
        {
            get => (bool)GetValue(CloseWhenBackButtonIsClickedProperty);
            set => SetValue(CloseWhenBackButtonIsClickedProperty, value);
        }

        /// <summary>
        /// Binds the popup to the view model; its alerts are shown on this popup. The view model is
        /// disposed with the popup.
        /// </summary>
        public void SetViewModel(ViewModelBase viewModel)
        {
            this.viewModel = viewModel;
            BindingContext = viewModel;
            if (viewModel != null)
            {
                viewModel.Navigation.Page = this;
            }
        }

        /// <summary>
        /// Makes the title tappable, running the command.
        /// </summary>
        public void SetToolbarTitleCommand(ICommand command)
        {
            var title = new Label { VerticalTextAlignment = TextAlignment.Center };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            title.GestureRecognizers.Add(new TapGestureRecognizer { Command = command });
            NavigationPage.SetTitleView(this, title);
        }

        /// <summary>
        /// Releases what the popup holds on to; the base disposes the view model given to SetViewModel.
        /// </summary>
        public virtual void DisposePage()
        {
            viewModel?.DisposeOnce();
        }

        protected override bool OnBackButtonPressed()
        {
            if (CloseWhenBackButtonIsClicked)
            {
                _ = this.RemovePopupFixed();
            }

            // A popup always takes the back button, so the page below it is not popped.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            popped = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(CheckPopped);
        }

        private void CheckPopped()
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
