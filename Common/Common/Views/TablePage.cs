using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Controls;
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// A page of form sections (GetListItems), built when the page gets its binding context and
    /// again on SetListItems. It can have a bar at the top, a footer text, pull to refresh (the
    /// binding context's PullToRefreshCommand) and Cancel/OK buttons (AddOKCancelButtons).
    /// </summary>
    public class TablePage : ExtendedContentPage
    {
        private readonly Label footer;
        private bool topStatusBarEnabled;
        private bool listSet;

        public TablePage()
        {
            Table = new FormView { VerticalOptions = LayoutOptions.FillAndExpand };
            Table.SetBinding(ListView.RefreshCommandProperty, "PullToRefreshCommand");
            Table.SetBinding(ListView.IsRefreshingProperty, "IsPullingToRefresh");

            TopStatusBar = new PageStatusBar { IsVisible = false, IsEnabled = false };
            PageStatusIndicator = new PageStatusIndicator();
            PageStatusIndicator.BindToViewModelStatus();
            footer = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, Margin = new Thickness(15, 5), IsVisible = false };

            Content = new StackLayout
            {
                Spacing = 0,
                Children = { TopStatusBar, PageStatusIndicator, Table, footer }
            };
        }

        /// <summary>
        /// The form the sections are shown in.
        /// </summary>
        public FormView Table { get; }

        /// <summary>
        /// The bar at the top; shown while TopStatusBarEnabled.
        /// </summary>
        public PageStatusBar TopStatusBar { get; }

        /// <summary>
        /// The page's status (busy, offline, retry) above the form.
        /// </summary>
        public PageStatusIndicator PageStatusIndicator { get; }

        public bool TopStatusBarEnabled
        {
            get => topStatusBarEnabled;
            set
            {
                topStatusBarEnabled = value;
                TopStatusBar.IsEnabled = value;
                TopStatusBar.IsVisible = value;
            }
        }

        public bool EnablePullToRefresh
        {
            get => Table.IsPullToRefreshEnabled;
            set => Table.IsPullToRefreshEnabled = value;
        }

        /// <summary>
        /// A text under the form.
        /// </summary>
        public string TableFooterText
        {
            get => footer.Text;
            set
            {
                footer.Text = value;
                footer.IsVisible = !string.IsNullOrEmpty(value);
            }
        }

        /// <summary>
        /// The accept button added by AddOKCancelButtons, or set by the page.
        /// </summary>
        public ExtendedToolbarItem AcceptButton { get; set; }

        /// <summary>
        /// The form's sections; null shows none.
        /// </summary>
        protected virtual List<FormSection> GetListItems()
        {
            return null;
        }

        /// <summary>
        /// Rebuilds the form from GetListItems.
        /// </summary>
        public void SetListItems()
        {
            listSet = true;
            var items = GetListItems();
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(() => Table.Items = items);
            }
            else
            {
                Table.Items = items;
            }
        }

        /// <summary>
        /// Adds Cancel (closing the page when CanCancel agrees) and an accept button with the text
        /// (OK by default) that runs AcceptHandler.
        /// </summary>
        public void AddOKCancelButtons(string acceptText = null)
        {
            var cancel = ToolbarExtensions.CreateCloseButton(new ClickCommand(CancelHandler), true, true);
            AcceptButton = new ExtendedToolbarItem
            {
                Text = acceptText ?? L.T("OK"),
                Order = ToolbarItemOrder.Primary,
                Priority = 1,
                Command = new ClickCommand(AcceptHandler)
            };
            SetToolbarItems(cancel, AcceptButton);
        }

        /// <summary>
        /// What the accept button does; the base ends any editing in the form.
        /// </summary>
        protected virtual void AcceptHandler()
        {
            Table.Unfocus();
        }

        /// <summary>
        /// Whether the page may close on Cancel or back; true by default.
        /// </summary>
        protected virtual Task<bool> CanCancel()
        {
            return Task.FromResult(true);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                SetListItems();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!listSet)
            {
                SetListItems();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (AcceptButton == null)
            {
                return base.OnBackButtonPressed();
            }

            CancelHandler();
            return true;
        }

        public override void DisposePage()
        {
            TopStatusBar.Dispose();
            base.DisposePage();
        }

        private async void CancelHandler()
        {
            if (!await CanCancel())
            {
                return;
            }

            if (Navigation.ModalStack.Count > 0 && this.IsModalRoot())
            {
                await Navigation.PopModalAsyncFixed();
            }
            else
            {
                await Navigation.PopAsyncFixed();
            }
        }
    }
}
