/*
 * Builds a popup of switches that choose what goes into a checklist's PDF, all bound to a view
 * model created for the given checklist ID. The four report-type buttons are not bound: each click
 * writes SelectedTaskType to the view model and then recolours every button from it, using a
 * dictionary from type to button. Task-only settings sit in one block that shows while
 * IncludeTasks is on, and two of its rows also depend on the chosen report type. Download sends
 * the view model's print arguments through PrintSettingsSelected but leaves the popup open; Cancel
 * pops it.
 */
using System;
using System.Collections.Generic;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Field.ViewModels.Popups;
using Xamarin.Forms;

namespace Field.Views.Popups
{
    /// <summary>
    /// Asks what a checklist's PDF holds (images, help texts, attachments, tasks and their report
    /// type) and raises PrintSettingsSelected with the choice; the caller closes the popup.
    /// </summary>
    public class PrintChecklistPopupPage : ExtendedPopupPage
    {
        /// <summary>
        /// Light green background that marks the chosen report type.
        /// </summary>
        private static readonly Color SelectedColor = Color.FromHex("#D6EAD9");

        private readonly PrintChecklistViewModel ViewModel;
        /// <summary>
        /// Holds one button per report type; AddTaskType fills it and MarkSelectedTaskType reads
        /// it.
        /// </summary>
        private readonly Dictionary<PrintTaskTypes, Button> TaskTypeButtons = new Dictionary<PrintTaskTypes, Button>();

        public event EventHandler<ChecklistPrintArgs> PrintSettingsSelected;

        public PrintChecklistPopupPage(int checklistID)
        {
            ViewModel = new PrintChecklistViewModel(checklistID) { PageTitle = L.T("Download PDF") };
            SetViewModel(ViewModel);
            Title = ViewModel.PageTitle;

            var taskTypes = new StackLayout { Spacing = 2 };
            AddTaskType(taskTypes, PrintTaskTypes.SingleReport, L.T("Single report"));
            AddTaskType(taskTypes, PrintTaskTypes.WorkerReport, L.T("Worker report"));
            AddTaskType(taskTypes, PrintTaskTypes.OverviewDrawing, L.T("Overview drawing"));
            AddTaskType(taskTypes, PrintTaskTypes.StatusReport, L.T("Status report"));
            // Called after all four buttons exist, so the view model's starting report type shows
            // as chosen before any tap.
            MarkSelectedTaskType();

            var taskOptions = new StackLayout
            {
                Children =
                {
                    SwitchRow(L.T("Include task attachments"), nameof(PrintChecklistViewModel.IncludeTaskAttachments)),
                    new Label { Text = L.T("Task report"), TextColor = Color.Gray },
                    taskTypes,
                    SwitchRow(L.T("Extra large images"), nameof(PrintChecklistViewModel.ExtraLargeImagesTask), nameof(PrintChecklistViewModel.ShowSingleTaskReportOptions)),
                    SwitchRow(L.T("Simple"), nameof(PrintChecklistViewModel.IsWorkerReportSimple), nameof(PrintChecklistViewModel.ShowWorkerReportOptions))
                }
            };
            // Hides every task setting at once while tasks are excluded; rows inside may be hidden
            // further by their own bindings.
            taskOptions.SetBinding(IsVisibleProperty, nameof(PrintChecklistViewModel.IncludeTasks));

            var downloadButton = new Button { Text = L.T("Download PDF") };
            // The arguments are built at click time, so they reflect the switches as they are
            // then; nothing here closes the popup.
            downloadButton.Clicked += (s, e) => PrintSettingsSelected?.Invoke(this, ViewModel.GetChecklistPrintArgs());
            var cancelButton = new Button { Text = L.T("Cancel") };
            cancelButton.Clicked += (s, e) => Navigation.PopPopupAsyncFixed();

            Content = new Frame
            {
                Margin = new Thickness(20),
                Padding = new Thickness(15),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                Content = new ScrollView
                {
                    Content = new StackLayout
                    {
                        Children =
                        {
                            new Label { Text = Title, FontAttributes = FontAttributes.Bold },
                            SwitchRow(L.T("Extra large images"), nameof(PrintChecklistViewModel.ExtraLargeImages)),
                            SwitchRow(L.T("Include help texts"), nameof(PrintChecklistViewModel.IncludeHelpTexts)),
                            SwitchRow(L.T("Include attachments"), nameof(PrintChecklistViewModel.IncludeChecklistAttachments)),
                            SwitchRow(L.T("Include tasks"), nameof(PrintChecklistViewModel.IncludeTasks)),
                            taskOptions,
                            downloadButton,
                            cancelButton
                        }
                    }
                }
            };
        }

        private void AddTaskType(StackLayout taskTypes, PrintTaskTypes type, string text)
        {
            var button = new Button { Text = text };
            button.Clicked += (s, e) =>
            {
                // The view model is written first, so the recolouring below reads the new choice.
                // For example, tapping Worker report sets WorkerReport, then only that button
                // turns green and the other three go back to Color.Default.
                ViewModel.SelectedTaskType = type;
                MarkSelectedTaskType();
            };
            TaskTypeButtons[type] = button;
            taskTypes.Children.Add(button);
        }

        private void MarkSelectedTaskType()
        {
            foreach (var taskType in TaskTypeButtons)
            {
                taskType.Value.BackgroundColor = ViewModel.SelectedTaskType == taskType.Key ? SelectedColor : Color.Default;
            }
        }

        /// <summary>
        /// IsToggled binds two-way by default, so flipping the switch writes the named view model
        /// property directly.
        /// </summary>
        private static View SwitchRow(string text, string valueProperty, string visibleProperty = null)
        {
            var toggle = new Switch();
            toggle.SetBinding(Switch.IsToggledProperty, valueProperty);
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label { Text = text, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand },
                    toggle
                }
            };
            // A row without a visibility property is always shown, though its parent block may
            // still hide it.
            if (visibleProperty != null)
            {
                row.SetBinding(IsVisibleProperty, visibleProperty);
            }

            return row;
        }
    }
}
