/*
 * Builds a reminder form for one task whose data a view model loads, starting with the Update call
 * at the end of the constructor. The recipient and front-page buttons are not bound, so the page
 * rebuilds them once the view model raises ShowSendButton and recolours them whenever the
 * recipients text or template name changes. Both steps run on the main thread because those
 * notifications may arrive from other threads. Taps write the selection back to the view model,
 * which stays the only holder of the choice. Results reach the caller through Sent, alert dialogs
 * and Cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;
using Field.ViewModels;
using Xamarin.Forms;

namespace Field.Views
{
    /// <summary>
    /// Sends a reminder about a task to chosen recipients, as a message (optionally logged on the
    /// task) or as a front page. Raises Sent (whether it was logged) or Cancelled; the caller
    /// closes the page.
    /// </summary>
    public class TaskReminderPage : ExtendedContentPage
    {
        /// <summary>
        /// Light green background that marks chosen recipients and the chosen template.
        /// </summary>
        private static readonly Color SelectedColor = Color.FromHex("#D6EAD9");

        private readonly TaskReminderViewModel ViewModel;
        private readonly StackLayout RecipientButtons;
        private readonly StackLayout FrontPageButtons;
        /// <summary>
        /// Each generated button maps to the ID it stands for, so MarkSelected can recolour buttons
        /// without rebuilding them.
        /// </summary>
        private readonly Dictionary<Button, int> RecipientIDs = new Dictionary<Button, int>();
        private readonly Dictionary<Button, int> FrontPageTemplateIDs = new Dictionary<Button, int>();

        /// <summary>
        /// The flag tells whether the reminder was logged on the task, as the view model reports
        /// it.
        /// </summary>
        public event EventHandler<bool> Sent;
        public event EventHandler Cancelled;

        public TaskReminderPage(int taskID)
        {
            ViewModel = new TaskReminderViewModel(taskID);
            SetViewModel(ViewModel);
            // Subscribed before Update runs, so no change raised during loading is missed.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.TaskReminderSent += ViewModel_TaskReminderSent;
            ViewModel.Failed += ViewModel_Failed;

            // The toolbar Cancel behaves like the back button, since both go through Cancel.
            SetToolbarItems(new ExtendedToolbarItem
            {
                Text = L.T("Cancel"),
                Order = ToolbarItemOrder.Primary,
                Command = new Command(Cancel)
            });

            var taskNameLabel = new Label { FontAttributes = FontAttributes.Bold };
            taskNameLabel.SetBinding(Label.TextProperty, nameof(TaskReminderViewModel.TaskName));

            var recipientsLabel = new Label();
            recipientsLabel.SetBinding(Label.FormattedTextProperty, nameof(TaskReminderViewModel.RecipientsFormatted));
            RecipientButtons = new StackLayout { Spacing = 2 };

            var frontPageNameLabel = new Label();
            frontPageNameLabel.SetBinding(Label.TextProperty, nameof(TaskReminderViewModel.ReportFrontPageTemplateName));
            var frontPageDescriptionLabel = new Label { TextColor = Color.Gray };
            frontPageDescriptionLabel.SetBinding(Label.TextProperty, nameof(TaskReminderViewModel.CustomFrontPageDescription));
            FrontPageButtons = new StackLayout { Spacing = 2 };
            var frontPageSection = new StackLayout
            {
                Children = { new Label { Text = L.T("Front page"), TextColor = Color.Gray }, frontPageNameLabel, FrontPageButtons, frontPageDescriptionLabel }
            };
            // The whole front-page section, template buttons included, hides when the view model
            // turns off ShowReportFrontPageEntry.
            frontPageSection.SetBinding(IsVisibleProperty, nameof(TaskReminderViewModel.ShowReportFrontPageEntry));

            var messageEditor = new Editor { Placeholder = L.T("Message"), AutoSize = EditorAutoSizeOption.TextChanges };
            messageEditor.SetBinding(Editor.TextProperty, nameof(TaskReminderViewModel.Message));
            messageEditor.SetBinding(IsVisibleProperty, nameof(TaskReminderViewModel.ShowMessageEntry));

            var logToTaskSwitch = new Switch();
            logToTaskSwitch.SetBinding(Switch.IsToggledProperty, nameof(TaskReminderViewModel.LogToTask));
            var logToTaskRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Label { Text = L.T("Log to task"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand }, logToTaskSwitch }
            };
            logToTaskRow.SetBinding(IsVisibleProperty, nameof(TaskReminderViewModel.ShowLogToTaskEntry));

            var sendButton = new Button { Text = L.T("Send") };
            sendButton.SetBinding(IsVisibleProperty, nameof(TaskReminderViewModel.ShowSendButton));
            // Send runs in the view model, and its outcome comes back only through
            // TaskReminderSent or Failed, not through this handler.
            sendButton.Clicked += async (s, e) => await ViewModel.Send();

            var form = new StackLayout
            {
                Children =
                {
                    taskNameLabel,
                    new Label { Text = L.T("Recipients"), TextColor = Color.Gray },
                    recipientsLabel,
                    RecipientButtons,
                    frontPageSection,
                    messageEditor,
                    logToTaskRow,
                    sendButton
                }
            };
            // The form hides while there is no data, leaving the spinner or the no-data text.
            form.SetBinding(IsVisibleProperty, nameof(ViewModelBase.ShowData));

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ViewModelBase.ShowActivityIndicator));
            busyIndicator.SetBinding(IsVisibleProperty, nameof(ViewModelBase.ShowActivityIndicator));

            var noDataLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            noDataLabel.SetBinding(Label.TextProperty, nameof(ViewModelBase.NoDataText));
            noDataLabel.SetBinding(IsVisibleProperty, nameof(ViewModelBase.ShowNoData));

            Content = new ScrollView
            {
                Content = new StackLayout { Padding = new Thickness(15), Children = { busyIndicator, noDataLabel, form } }
            };

            // Called last, after every binding and subscription is in place.
            ViewModel.Update();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ShowSendButton is raised once loading has finished; the choices come from what it loaded.
            if (e.PropertyName == nameof(TaskReminderViewModel.ShowSendButton))
            {
                Device.BeginInvokeOnMainThread(ShowChoices);
            }
            else if (e.PropertyName == nameof(TaskReminderViewModel.RecipientsFormatted)
                     || e.PropertyName == nameof(TaskReminderViewModel.ReportFrontPageTemplateName))
            {
                // Both of these properties change when a selection changes, so they serve as the
                // cue to recolour the buttons.
                Device.BeginInvokeOnMainThread(MarkSelected);
            }
        }

        private void ShowChoices()
        {
            // Rebuilds from scratch, clearing the buttons and their ID map together so neither
            // keeps stale entries; a null list produces no buttons.
            RecipientButtons.Children.Clear();
            RecipientIDs.Clear();
            foreach (var recipient in ViewModel.Recipients ?? Enumerable.Empty<Service.RecipientUser>())
            {
                var button = new Button { Text = recipient.Name };
                // The lambda captures this recipient's ID, so each button toggles only its own
                // user.
                button.Clicked += (s, e) => ToggleRecipient(recipient.SiteUserID);
                RecipientIDs[button] = recipient.SiteUserID;
                RecipientButtons.Children.Add(button);
            }

            FrontPageButtons.Children.Clear();
            FrontPageTemplateIDs.Clear();
            foreach (var template in ViewModel.FrontPageTemplateItems ?? Enumerable.Empty<Service.FrontPageTemplateItem>())
            {
                var button = new Button { Text = template.Name };
                // Choosing the chosen template again clears the choice.
                button.Clicked += (s, e) => ViewModel.SelectedFrontPageTemplateID = template.ID;
                FrontPageTemplateIDs[button] = template.ID;
                FrontPageButtons.Children.Add(button);
            }

            MarkSelected();
        }

        private void ToggleRecipient(int siteUserID)
        {
            // Works on a copy of the selection. For example, with [4, 7] selected, tapping 7
            // removes it and gives [4], and tapping 9 then adds it and gives [4, 9].
            var selected = ViewModel.SelectedRecipientSiteUserIDs.ToList();
            if (!selected.Remove(siteUserID))
            {
                selected.Add(siteUserID);
            }

            // Assigned anew, as only assigning the list updates the recipients text.
            ViewModel.SelectedRecipientSiteUserIDs = selected;
        }

        private void MarkSelected()
        {
            foreach (var recipient in RecipientIDs)
            {
                // The selection is read back from the view model, so the buttons reflect changes
                // made there as well as taps.
                var isSelected = ViewModel.SelectedRecipientSiteUserIDs.Contains(recipient.Value);
                recipient.Key.BackgroundColor = isSelected ? SelectedColor : Color.Default;
            }

            foreach (var template in FrontPageTemplateIDs)
            {
                var isSelected = ViewModel.SelectedFrontPageTemplateID == template.Value;
                template.Key.BackgroundColor = isSelected ? SelectedColor : Color.Default;
            }
        }

        private void ViewModel_TaskReminderSent(object sender, bool logToTask)
        {
            // Moved to the main thread before Sent is raised, so the caller can touch the UI.
            Device.BeginInvokeOnMainThread(() => Sent?.Invoke(this, logToTask));
        }

        private void ViewModel_Failed(object sender, (string Title, string Message) failure)
        {
            // Each failure carries its own title and text, and the dialog offers only an OK
            // button.
            Device.BeginInvokeOnMainThread(() => DisplayAlert(failure.Title, failure.Message, L.T("OK")));
        }

        private void Cancel()
        {
            // A send still fetching its front page stops before notifying anyone.
            ViewModel.IsPageCancelled = true;
            // Raised after the flag is set, so any send still running is already marked cancelled
            // when the caller reacts.
            Cancelled?.Invoke(this, EventArgs.Empty);
        }

        protected override bool OnBackButtonPressed()
        {
            Cancel();
            // Returning true stops the platform's own back navigation; the caller closes the page
            // when Cancelled fires.
            return true;
        }

        public override void DisposePage()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.TaskReminderSent -= ViewModel_TaskReminderSent;
            ViewModel.Failed -= ViewModel_Failed;
            // The view model handlers are removed before the base clean-up, so later view model
            // notifications no longer reach this page.
            base.DisposePage();
        }
    }
}
