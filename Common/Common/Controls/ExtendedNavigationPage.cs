using System.Linq;
using Common.Extensions;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// The app's navigation page. When it is itself taken away (a modal closed), the pages it held
    /// are told they have been popped.
    /// </summary>
    public class ExtendedNavigationPage : NavigationPage
    {
        public ExtendedNavigationPage()
        {
        }

        public ExtendedNavigationPage(Page root) : base(root)
        {
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                if (this.IsInApp())
                {
                    return;
                }

                foreach (var page in Navigation.NavigationStack.OfType<ExtendedContentPage>().Reverse().ToList())
                {
                    page.CheckPopped();
                }
            });
        }
    }
}
