/*
 * Shows a popup card for one person, built from either an address-book user or a
 * responsible-details user. Both constructors copy the same five values into properties, build the
 * XAML controls, then fill them. Name and company go into labels, and an "(invited)" marker
 * appears only while the user is unconfirmed. E-mail and phone become tappable rows that open a
 * mail link or the phone dialer, and dismissing the popup raises Closed so the opener can react.
 */
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using Rg.Plugins.Popup.Pages;
using System;
using Field.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.DependencyServices;

namespace Field.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressBookUserPage : PopupPage
    {
        /// <summary>
        /// Raised by both dismiss handlers below, the back-button one and the background-tap one.
        /// </summary>
        public event EventHandler Closed;

        public string Name { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public bool IsConfirmed { get; set; }

        public AddressBookUserPage(APP_AddressBookUser user)
        {
            Name = user.Name;
            Company = user.Company;
            Email = user.Email;
            Phone = user.Phone;
            // The active flag counts as confirmed here, so an inactive address-book user is shown
            // as invited.
            IsConfirmed = user.Active;

            // InitializeComponent must run before SetupUI, which writes to the named controls it
            // creates; the properties are set first so SetupUI can read them.
            InitializeComponent();
            SetupUI();
        }

        public AddressBookUserPage(APP_ResponsibleDetailsUser user)
        {
            Name = user.Name;
            Company = user.Company;
            Email = user.Email;
            Phone = user.Phone;
            IsConfirmed = user.IsConfirmed;

            InitializeComponent();
            SetupUI();
        }

        protected override bool OnBackButtonPressed()
        {
            Closed?.Invoke(this, EventArgs.Empty);

            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            // A background tap starts the pop without awaiting it and then raises Closed; the
            // back-button handler does no explicit pop.
            Navigation.PopPopupAsyncFixed();

            Closed?.Invoke(this, EventArgs.Empty);

            return base.OnBackgroundClicked();
        }

        private void SetupUI()
        {
            UserName.Text = Name;
            UserCompany.Text = Company;

            // With IsConfirmed false, the status label is made visible with the translated word in
            // parentheses, for example "(invited)"; otherwise its visibility is left as the XAML
            // sets it.
            if (!IsConfirmed)
            {
                UserStatus.IsVisible = true;
                UserStatus.Text = "(" + L.T("invited") + ")";
            }

            // One section with two rows; the accessory is set to None so each row acts as a tap
            // target with no accessory shown.
            UserInfoTable.Items = new System.Collections.Generic.List<FormSection>
            {
                new FormSection
                {
                    Children = new System.Collections.Generic.List<FormEntry>
                    {
                        new NavigateFormEntry
                        {
                            Label = L.T("E-mail"),
                            Value = Email,
                            Clicked = EmailClicked,
                            CellAccessory = Common.Extensions.AccessoryType.None
                        },
                        new NavigateFormEntry
                        {
                            Label = L.T("Phone"),
                            Value = Phone,
                            Clicked = PhoneClicked,
                            CellAccessory = Common.Extensions.AccessoryType.None
                        }
                    }
                }
            };
        }

        private void EmailClicked()
        {
            try
            {
                // Any exception from building or opening the mail link is reported instead of
                // propagating to the caller.
                Device.OpenUri(new Uri("mailto:" + Email));
            }
            catch (Exception ex)
            {
                CalbedexUtil.ReportError(ex);
            }
        }

        private void PhoneClicked()
        {
            try
            {
                // Blank or whitespace-only numbers are skipped, so tapping an empty phone row does
                // nothing.
                if (!string.IsNullOrWhiteSpace(Phone))
                {
                    DependencyServiceFactory.AppUtils.OpenPhone(Phone);
                }
            }
            catch (Exception ex)
            {
                CalbedexUtil.ReportError(ex);
            }
        }
    }
}
