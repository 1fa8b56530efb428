using System;
using System.Threading.Tasks;
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// A popup that runs a long task (an ActivityPopupViewModelBase) and shows its header, text,
    /// progress and button. The task starts when the popup is first shown or on Start. The popup
    /// does not close itself: Closed and Succeeded tell the caller when to close it.
    /// </summary>
    public class ActivityPopupPage : ExtendedPopupPage
    {
        private readonly ActivityPopupViewModelBase viewModel;
        private readonly TaskCompletionSource<ActivityPopupViewModelBase.ClosedEvent> result = new TaskCompletionSource<ActivityPopupViewModelBase.ClosedEvent>();
        private bool started;

        /// <summary>
        /// Raised when the popup should close, with the reason.
        /// </summary>
        public event EventHandler<ActivityPopupViewModelBase.ClosedEvent> Closed;

        /// <summary>
        /// Raised when the task has succeeded.
        /// </summary>
        public event EventHandler Succeeded;

        /// <param name="keepOpenOnBackgroundTap">When set, tapping beside the popup does nothing;
        /// otherwise it cancels the task.</param>
        public ActivityPopupPage(ActivityPopupViewModelBase viewModel, bool keepOpenOnBackgroundTap = false)
        {
            this.viewModel = viewModel;
            CloseWhenBackgroundIsClicked = false;
            KeepOpenOnBackgroundTap = keepOpenOnBackgroundTap;
            viewModel.Closed += ViewModel_Closed;
            viewModel.Succeeded += ViewModel_Succeeded;
            SetViewModel(viewModel);

            var header = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            header.SetBinding(Label.TextProperty, nameof(ActivityPopupViewModelBase.HeaderLabel));
            var label = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center };
            label.SetBinding(Label.TextProperty, nameof(ActivityPopupViewModelBase.Label));
            var spinner = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center };
            spinner.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ActivityPopupViewModelBase.IsBusy));
            spinner.SetBinding(IsVisibleProperty, nameof(ActivityPopupViewModelBase.IsBusy));
            var progress = new ProgressBar { ProgressColor = CalbedexUtil.CalbedexGreenColor };
            progress.SetBinding(ProgressBar.ProgressProperty, nameof(ActivityPopupViewModelBase.Progress));
            progress.SetBinding(IsVisibleProperty, nameof(ActivityPopupViewModelBase.ShowProgress));

            var button = new Button { BackgroundColor = Color.Transparent, TextColor = CalbedexUtil.CalbedexGreenColor, Command = new ClickCommand(viewModel.ButtonClicked) };
            button.SetBinding(Button.TextProperty, nameof(ActivityPopupViewModelBase.ButtonLabel));
            button.SetBinding(IsVisibleProperty, nameof(ActivityPopupViewModelBase.ShowButton));
            var cancel = new Button { Text = L.T("Cancel"), BackgroundColor = Color.Transparent, TextColor = Color.Gray, Command = new ClickCommand(viewModel.Cancel) };
            cancel.SetBinding(IsVisibleProperty, nameof(ActivityPopupViewModelBase.ShowCancelButton));

            Content = new PopupFrame
            {
                Margin = new Thickness(30),
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Spacing = 10,
                    Padding = new Thickness(15),
                    Children =
                    {
                        header,
                        label,
                        spinner,
                        progress,
                        new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { cancel, button } }
                    }
                }
            };
        }

        /// <summary>
        /// When set, tapping beside the popup does nothing; otherwise it cancels the task.
        /// </summary>
        public bool KeepOpenOnBackgroundTap { get; set; }

        /// <summary>
        /// Starts the task (once) and gives how the popup ended: Success when the task succeeded,
        /// else the reason it was closed.
        /// </summary>
        public Task<ActivityPopupViewModelBase.ClosedEvent> Start()
        {
            if (!started)
            {
                started = true;
                viewModel.Start();
            }

            return result.Task;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _ = Start();
        }

        protected override bool OnBackgroundClicked()
        {
            if (!KeepOpenOnBackgroundTap)
            {
                viewModel.Cancel();
            }

            return false;
        }

        protected override bool OnBackButtonPressed()
        {
            if (CloseWhenBackButtonIsClicked)
            {
                viewModel.Cancel();
            }

            return true;
        }

        private void ViewModel_Closed(object sender, ActivityPopupViewModelBase.ClosedEvent closedEvent)
        {
            result.TrySetResult(closedEvent);
            Closed?.Invoke(this, closedEvent);
        }

        private void ViewModel_Succeeded(object sender, EventArgs e)
        {
            result.TrySetResult(ActivityPopupViewModelBase.ClosedEvent.Success);
            Succeeded?.Invoke(this, EventArgs.Empty);
        }

        public override void DisposePage()
        {
            viewModel.Closed -= ViewModel_Closed;
            viewModel.Succeeded -= ViewModel_Succeeded;
            if (viewModel.IsBusy)
            {
                viewModel.Stop();
            }

            base.DisposePage();
        }
    }
}
