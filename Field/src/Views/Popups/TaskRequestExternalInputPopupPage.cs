/*
 * Popup form for asking an external party to give input on a task. Email, name, company and
 * message are bound to TaskRequestExternalInputViewModel. The built-in dismissal is turned off, so
 * back and background taps go through CanClosePopup, which asks before discarding edits and raises
 * Cancelled. The send button checks connectivity and validity, shows a loading popup while the
 * view model sends, and raises Sent or shows an error alert. The popup does not pop itself on
 * either event.
 */
using System;
using System.Collections.Generic;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Common.Views;
using Common.Views.Popups;
using static Field.Services.WS;
using Field.Utilities;
using Field.ViewModels.Popups;
using Xamarin.Forms;

namespace Field.Views.Popups
{
    public class TaskRequestExternalInputPopupPage : TablePopupPage
    {
        public event EventHandler Sent;
        public event EventHandler Cancelled;

        readonly TaskRequestExternalInputViewModel ViewModel;
        public TaskRequestExternalInputPopupPage(int taskId)
        {
            ViewModel = new TaskRequestExternalInputViewModel(taskId);
            BindingContext = ViewModel;
            // Both automatic close paths are disabled so that every close attempt passes through
            // CanClosePopup.
            CloseWhenBackButtonIsClicked = false;
            CloseWhenBackgroundIsClicked = false;
            SetHeaderTemplate(FieldUtilities.GetTitleHeaderTemplate(L.T("Request input from external party")));
        }

        protected override List<FormSection> GetListItems()
        {
            return new List<FormSection>
            {
                new FormSection
                {
                    Children = new List<FormEntry>
                    {
                        new TextFormEntry(ViewModel, nameof(ViewModel.Email))
                        {
                            Label = L.T("E-mail"),
                            Keyboard = Keyboard.Email,
                            AutoCorrect = false,
                            IsRequired = true
                        },
                        new TextFormEntry(ViewModel, nameof(ViewModel.Name))
                        {
                            Label = L.T("Name"),
                            IsRequired = true,
                            AutoCorrect = false
                        },
                        new TextFormEntry(ViewModel, nameof(ViewModel.CompanyName))
                        {
                            Label = L.T("Company name"),
                            IsRequired = true,
                            AutoCorrect = false
                        },
                        new TextMultiLineFormEntry(ViewModel, nameof(ViewModel.Message), "")
                        {
                            Label = L.T("Message"),
                            IsRequired = true,
                            MinimumLines = 5
                        }
                    }
                },
                new FormSection
                {
                    Children = new List<FormEntry>
                    {
                        new ButtonFormEntry
                        {
                            Value = L.T("Send request"),
                            TextColor = CalbedexUtil.CalbedexGreenColor,
                            Clicked = OnSendButtonClicked
                        }
                    }
                }
            };
        }

        void CanClosePopup()
        {
            // An unchanged form raises Cancelled at once. A changed one asks first: "Delete"
            // raises Cancelled, and "Cancel" does nothing and keeps the popup open.
            if (ViewModel.IsChanged)
            {
                // The alert is scheduled on the main thread, so this method returns before the
                // user answers.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyServiceFactory.AppUtils.DisplayAlert(L.T("Are you sure you want to discard your changes?"), null, new AlertButton(L.T("Delete"), AlertButton.Type.Accept, () =>
                    {
                        Cancelled?.Invoke(this, EventArgs.Empty);
                    }), new AlertButton(L.T("Cancel"), AlertButton.Type.Cancel, () => { }));
                });

                return;
            }

            Cancelled?.Invoke(this, EventArgs.Empty);
        }

        protected override bool OnBackgroundClicked()
        {
            CanClosePopup();
            return base.OnBackgroundClicked();
        }

        protected override bool OnBackButtonPressed()
        {
            CanClosePopup();
            // Returning true marks the back press as handled, so closing depends only on the
            // Cancelled handler.
            return true;
        }

        async void OnSendButtonClicked()
        {
            // Connectivity is checked before validation, so an offline user sees this alert
            // whatever the form holds.
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                await DisplayAlert(L.T("Could not send the request"), L.T("Please check your internet connection."), L.T("OK"));
                return;
            }
            // When IsValidInput returns false, this handler does nothing further.
            if (ViewModel.IsValidInput())
            {
                //Display loading popup
                await Navigation.PushPopupAsyncFixed(new LoadingPopup(L.T("Sending...")));

                // Send runs while the loading popup is shown. A false result shows an error alert
                // and leaves the form open. The loading popup is removed afterwards in both cases.
                bool didSendRequest = await ViewModel.Send();
                if (didSendRequest)
                {
                    Sent?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    await DisplayAlert(L.T("Could not send the request"), L.T("An error occurred"), L.T("OK"));
                }

                //Remove loading popup
                await Navigation.PopPopupAsyncFixed();

            }
        }
    }
}
