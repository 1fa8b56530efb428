using System;
using Common.DependencyServices;
using Common.Utilities;

namespace Common.ViewModels
{
    /// <summary>
    /// The view model of an ActivityPopupPage: a long task with a header, a line of text, a
    /// progress bar and a button that cancels while busy and closes when done.
    /// </summary>
    public class ActivityPopupViewModelBase : ViewModelBase
    {
        /// <summary>
        /// How the popup was closed.
        /// </summary>
        public enum ClosedEvent
        {
            /// <summary>The button was tapped after the task ended.</summary>
            OK,
            /// <summary>The task was cancelled while it ran.</summary>
            Cancelled,
            /// <summary>The task succeeded.</summary>
            Success
        }

        private string headerLabel;
        private string label;
        private string buttonLabel = L.T("Cancel");
        private bool showButton = true;
        private bool showCancelButton;
        private bool showProgress;
        private double progress;

        /// <summary>
        /// Raised when the popup should close, with the reason.
        /// </summary>
        public event EventHandler<ClosedEvent> Closed;

        /// <summary>
        /// Raised when the task has succeeded.
        /// </summary>
        public event EventHandler Succeeded;

        public string HeaderLabel
        {
            get => headerLabel;
            set
            {
                headerLabel = value;
                OnPropertyChanged();
            }
        }

        public string Label
        {
            get => label;
            set
            {
                label = value;
                OnPropertyChanged();
            }
        }

        public string ButtonLabel
        {
            get => buttonLabel;
            set
            {
                buttonLabel = value;
                OnPropertyChanged();
            }
        }

        public bool ShowButton
        {
            get => showButton;
            set
            {
                showButton = value;
                OnPropertyChanged();
            }
        }

        public bool ShowCancelButton
        {
            get => showCancelButton;
            set
            {
                showCancelButton = value;
                OnPropertyChanged();
            }
        }

        public bool ShowProgress
        {
            get => showProgress;
            set
            {
                showProgress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// From 0 to 1.
        /// </summary>
        public double Progress
        {
            get => progress;
            private set
            {
                progress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts the task; the popup calls it once when shown.
        /// </summary>
        public virtual void Start()
        {
        }

        /// <summary>
        /// Stops the task.
        /// </summary>
        public virtual void Stop()
        {
            IsBusy = false;
            ShowProgress = false;
        }

        /// <summary>
        /// Called when the user cancels a running task, before it is stopped.
        /// </summary>
        protected virtual void WillCancel()
        {
        }

        /// <summary>
        /// The popup's button: cancels while the task runs, else closes the popup.
        /// </summary>
        public void ButtonClicked()
        {
            if (IsBusy)
            {
                Cancel();
            }
            else
            {
                DispatchClosedEvent(ClosedEvent.OK);
            }
        }

        /// <summary>
        /// Cancels the task and closes the popup.
        /// </summary>
        public void Cancel()
        {
            if (IsBusy)
            {
                WillCancel();
            }

            Stop();
            DispatchClosedEvent(ClosedEvent.Cancelled);
        }

        protected void SetProgress(double value)
        {
            Progress = double.IsNaN(value) || double.IsInfinity(value) ? 0 : Math.Max(0, Math.Min(1, value));
        }

        /// <summary>
        /// Shows an error in the popup and reports the exception. A fatal error ends the task, and
        /// the button then closes the popup.
        /// </summary>
        protected void ShowErrorMessage(string message = null, string title = null, Exception exception = null, bool fatal = false)
        {
            HeaderLabel = title ?? L.T("An error occurred");
            Label = message;
            ShowProgress = false;
            ShowButton = true;
            if (exception != null)
            {
                CalbedexUtil.ReportError(exception);
            }

            if (fatal)
            {
                IsBusy = false;
                ShowCancelButton = false;
                ButtonLabel = L.T("OK");
            }
        }

        /// <summary>
        /// True when online; otherwise says so in the popup.
        /// </summary>
        protected bool HasInternetConnection()
        {
            if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                return true;
            }

            HeaderLabel = L.T("No connection");
            Label = L.T("Please check your internet connection and try again.");
            ShowProgress = false;
            ShowButton = true;
            return false;
        }

        protected void DispatchClosedEvent(ClosedEvent closedEvent)
        {
            Closed?.Invoke(this, closedEvent);
        }

        protected void DispatchSucceededEvent()
        {
            Succeeded?.Invoke(this, EventArgs.Empty);
        }
    }
}
