// Stand-in for the Rg.Plugins.Popup package (not served here): the page the app shows over another
// page. Pushed and popped through PopupNavigation.Instance; nothing is drawn, a host shows the top
// of PopupNavigation.Instance.PopupStack over the page it covers.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        /// <summary>
        /// Raised first when the background around the popup is tapped.
        /// </summary>
        public event EventHandler BackgroundClicked;

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        /// <summary>
        /// Returns whether a background tap closes the popup; by default CloseWhenBackgroundIsClicked.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }

        /// <summary>
        /// What a tap on the background does (a host calls it): raises BackgroundClicked, asks
        /// OnBackgroundClicked and, if it says so, removes this popup from the stack unless it has
        /// already left it. Returns whether the popup was removed here.
        /// </summary>
        public bool SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (!OnBackgroundClicked() || !PopupNavigation.Instance.PopupStack.Contains(this))
                return false;
            _ = PopupNavigation.Instance.RemovePageAsync(this);
            return true;
        }
    }
}
