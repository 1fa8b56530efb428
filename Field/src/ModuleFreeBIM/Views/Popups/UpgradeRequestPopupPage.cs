/*
 * Shows a popup form that collects an email, phone number, role and optional message, then sends
 * them as a promotion request for the module passed to the constructor. The constructor installs
 * the header and footer templates and a floating send button. GetFooterTemplate creates the two
 * consent switches at that point. GetListItems builds the form rows and keeps each entry in a
 * field that SendRequest later reads. SendRequest runs CanSendRequest first, which shows its own
 * alert and stops at the first problem. After the server call returns, it raises TrialRequestSent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common.Controls;
using Common.Controls.FAB;
using Common.Controls.Form;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.Views;
using Field.Service;
using static Field.Services.WS;
using Xamarin.Forms;

namespace Field.ModuleFreeBIM.Views.Popups
{
    /// <summary>
    /// When a user requests an upgrade, they will see this page.
    /// This page displays a form with fields where the user can specify specific info.
    /// The form takes care of sending the request to the server.
    /// </summary>
    public class UpgradeRequestPopupPage : TablePopupPage
    {
        /// <summary>
        /// Assigned inside GetListItems and stay null until it has run; SendRequest and
        /// CanSendRequest read their Value directly.
        /// </summary>
        private TextFormEntry EmailEntry;
        private TextFormEntry PhoneNumberEntry;
        private NavigateFormEntry RoleEntry;
        /// <summary>
        /// Created by GetFooterTemplate during construction. ContactSwitch only gates sending,
        /// while NewsletterSwitch's state is sent with the request.
        /// </summary>
        private Switch ContactSwitch;
        private Switch NewsletterSwitch;
        private Common.Controls.Form.Entries.TextMultiLineFormEntry MessageEntry;

        /// <summary>
        /// Fixed for the life of the popup and sent as RequestedModule.
        /// </summary>
        private readonly APP_FreeBimPromotionRequestModuleEnum Module;
        /// <summary>
        /// Null until the user picks a role in SelectRole. CanSendRequest refuses to send while it
        /// is null.
        /// </summary>
        private APP_FreeBimPromotionRequestRoleEnum? Role;

        /// <summary>
        /// Raised only after the server call completes without throwing. The popup does not close
        /// itself, so a handler must do that.
        /// </summary>
        public event EventHandler TrialRequestSent;

        public UpgradeRequestPopupPage(APP_FreeBimPromotionRequestModuleEnum module)
        {
            BindingContext = new object();

            Module = module;

            SetHeaderTemplate(GetHeaderTemplate());
            SetFooterTemplate(GetFooterTemplate());

            Table.HasFab = true;
            // Anchored to the bottom-right corner and moved 15 units in from each edge. Tapping it
            // runs SendRequest.
            MainGrid.Children.Add(new FloatingActionButton
            {
                Source = CalbedexUtil.OnPlatform<string>("SendFAB.png", "Send.png"),
                NormalColor = CalbedexUtil.CalbedexGreenColor,
                RippleColor = Color.Gray,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                TranslationX = -15,
                TranslationY = -15,
                Command = new ClickCommand(SendRequest)
            });
        }

        /// <summary>
        /// Email and phone are prefilled from the current user, and the role row opens a picker
        /// instead of taking text. The message is the only entry not marked required.
        /// </summary>
        protected override List<FormSection> GetListItems()
        {
            var items = new List<FormSection>();

            // Info
            items.Add(new FormSection
            {
                Title = L.T("Your information"),
                Children = new List<FormEntry>
                {
                    (EmailEntry = new TextFormEntry
                    {
                        Label = L.T("Email"),
                        Value = UserData.IsDemoUser ? null : UserData.Email,
                        CellAccessory = Common.Extensions.AccessoryType.None,
                        Keyboard = Keyboard.Email,
                        AutoCorrect = false,
                        IsRequired = true
                    }),
                    (PhoneNumberEntry = new TextFormEntry
                    {
                        Label = L.T("Phone number"),
                        Value = UserData.PhoneNumber,
                        Keyboard = Keyboard.Telephone,
                        IsRequired = true
                    }),
                    (RoleEntry = new NavigateFormEntry
                    {
                        Label = L.T("Role"),
                        Clicked = SelectRole,
                        IsRequired = true
                    })
                }
            });

            items.Add(new FormSection
            {
                Title = L.T("Message"),
                Children = new List<FormEntry>
                {
                    (MessageEntry = new Common.Controls.Form.Entries.TextMultiLineFormEntry
                    {
                        MinimumLines = 3
                    })
                }
            });

            return items;
        }

        private async void SendRequest()
        {
            if (!CanSendRequest())
            {
                return;
            }
            try
            {
                // The device language's display name is sent instead of a code. The contact
                // consent is not part of the request; it only gates sending.
                var request = new APP_FreeBimPromotionRequest
                {
                    Email = EmailEntry.Value,
                    Phone = PhoneNumberEntry.Value,
                    UserRole = Role ?? APP_FreeBimPromotionRequestRoleEnum.Other,
                    Language = DependencyServiceFactory.AppUtils.GetDeviceLanguageDisplayName(),
                    Message = MessageEntry.Value,
                    ReceiveNewsletters = NewsletterSwitch.IsToggled,
                    RequestedModule = Module
                };
                // If this throws, the catch shows an alert and TrialRequestSent is not raised, so
                // the user can retry.
                await global::Field.Services.WS.Field.SendFreeBimPromotionRequestAsync(request);
                TrialRequestSent?.Invoke(this, EventArgs.Empty);
            }
            catch(Exception e)
            {
                await DisplayAlert(L.T("Error"), L.T("Unable to send your request. Please try again later."), L.T("OK"));
            }
        }

        /// <summary>
        /// Checks run in order: connectivity, email, phone, role, then contact consent. The
        /// connectivity alert has its own title, while the other errors are shown as the alert
        /// title with no message.
        /// </summary>
        private bool CanSendRequest()
        {
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                DisplayAlert(L.T("No internet connection"), L.T("You must be online to send your request."), L.T("OK"));
                return false;
            }
            string error = null;
            if (!CalbedexUtil.IsValidEmailAddress(EmailEntry.Value))
            {
                error = L.T("Please enter a valid email address.");
            }
            else if (string.IsNullOrWhiteSpace(PhoneNumberEntry.Value?.Trim()))
            {
                error = L.T("Please enter your phone number.");
            }
            else if (Role == null)
            {
                error = L.T("Please select your role in the company.");
            }
            else if (!ContactSwitch.IsToggled)
            {
                error = L.T("Please accept that Calbedex may contact you by phone or email.");
            }
            if (error != null)
            {
                DisplayAlert(error, null, L.T("OK"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The data stored on each item is the enum value that is sent. The localized label is only
        /// what the entry displays.
        /// </summary>
        private async void SelectRole()
        {
            var items = new List<ActionSheetItem>
            {
                new ActionSheetItem(L.T("Contractor"), data: APP_FreeBimPromotionRequestRoleEnum.Contractor),
                new ActionSheetItem(L.T("Advisor"), data: APP_FreeBimPromotionRequestRoleEnum.Advisor),
                new ActionSheetItem(L.T("Building owner"), data: APP_FreeBimPromotionRequestRoleEnum.BuildingOwner),
                new ActionSheetItem(L.T("Other (role)", "Other"), data: APP_FreeBimPromotionRequestRoleEnum.Other)
            };
            var selectedItem = await ActionSheet.Show(items, L.T("Select role"));
            // A dismissed sheet returns null, which keeps any previously chosen role and label.
            if (selectedItem != null)
            {
                Role = (APP_FreeBimPromotionRequestRoleEnum)selectedItem.Data;
                RoleEntry.Value = selectedItem.Label;
            }
        }

        #region Table header and footer

        /// <summary>
        /// Builds a centered gray title and subtitle. The bottom padding differs per platform.
        /// </summary>
        private DataTemplate GetHeaderTemplate()
        {
            var titleLbl = new Label
            {
                Text = L.T("Contact me"),
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            var subTitleLbl = new Label
            {
                Text = L.T("Fill out the form and we will contact you shortly."),
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 20, 10, CalbedexUtil.OnPlatform(0, 5, 5))
            };
            stackLayout.Children.Add(titleLbl);
            stackLayout.Children.Add(subTitleLbl);
            // The template returns the same prebuilt layout each time it is used, rather than
            // creating a new one.
            return new DataTemplate((() => stackLayout));
        }

        /// <summary>
        /// Two columns, one auto-sized and one filling the rest, and two auto-height rows. These
        /// hold the two switches beside their explanatory labels.
        /// </summary>
        private DataTemplate GetFooterTemplate()
        {
            var footer = new Grid
            {
                Padding = new Thickness(16, 8, 16, CalbedexUtil.OnPlatform(80, 60, 0)),
                RowSpacing = 16,
                ColumnSpacing = 16
            };
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            footer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            footer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // These are stored in fields so that CanSendRequest and SendRequest can read their
            // toggled state.
            ContactSwitch = new Switch { Margin = new Thickness(0, 4, 0, 0), VerticalOptions = LayoutOptions.Start };
            NewsletterSwitch = new Switch { Margin = new Thickness(0, 4, 0, 0), VerticalOptions = LayoutOptions.Start };

            var contactLbl = new Label
            {
                Text = L.T("Calbedex may contact me by email or phone."),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            var newsletterLbl = new Label
            {
                Text = L.T("I would like to receive emails from Calbedex about the latest developments, industry best practices, upcoming events and invitations to webinars. You may unsubscribe at any time."),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            footer.AddChild(ContactSwitch, 0, 0);
            footer.AddChild(NewsletterSwitch, 1, 0);
            footer.AddChild(contactLbl, 0, 1);
            footer.AddChild(newsletterLbl, 1, 1);

            // Like the header, the template returns the single footer instance, so the switches
            // read through the fields are the ones on screen.
            return new DataTemplate((() => footer));
        }

        #endregion
    }
}
