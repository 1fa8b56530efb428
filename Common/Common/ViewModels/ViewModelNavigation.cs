using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.ViewModels
{
    /// <summary>
    /// What a view model may ask of the page that shows it: alerts and where the page stands. Until
    /// a page is attached it speaks for the page on top of the app.
    /// </summary>
    public class ViewModelNavigation
    {
        private readonly WeakReference<Page> page = new WeakReference<Page>(null);

        internal Page Page
        {
            get
            {
                if (page.TryGetTarget(out var attached) && attached != null)
                {
                    return attached;
                }

                return TopPage();
            }
            set => page.SetTarget(value);
        }

        /// <summary>
        /// The number of pages in the navigation stack of the page.
        /// </summary>
        public int NavigationStackCount => Page?.Navigation?.NavigationStack?.Count ?? 0;

        /// <summary>
        /// True when the page is shown as a modal page, alone or at the root of a modal navigation page.
        /// </summary>
        public bool IsModalPage
        {
            get
            {
                var shown = Page;
                var modals = Application.Current?.MainPage?.Navigation?.ModalStack;
                if (shown == null || modals == null)
                {
                    return false;
                }

                return modals.Any(modal => modal == shown || (modal is NavigationPage navigation && navigation.Navigation.NavigationStack.Contains(shown)));
            }
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return OnMainThread(() => Page?.DisplayAlert(title, message, cancel) ?? Task.CompletedTask);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return OnMainThread(() => Page?.DisplayAlert(title, message, accept, cancel) ?? Task.FromResult(false));
        }

        private static Task OnMainThread(Func<Task> show)
        {
            return OnMainThread(async () =>
            {
                await show();
                return true;
            });
        }

        private static Task<T> OnMainThread<T>(Func<Task<T>> show)
        {
            if (!Device.IsInvokeRequired)
            {
                return show();
            }

            var done = new TaskCompletionSource<T>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    done.SetResult(await show());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        private static Page TopPage()
        {
            var top = Application.Current?.MainPage;
            if (top == null)
            {
                return null;
            }

            top = top.Navigation.ModalStack.LastOrDefault() ?? top;
            while (true)
            {
                var inner = top is NavigationPage navigation ? navigation.CurrentPage
                    : top is TabbedPage tabbed ? tabbed.CurrentPage
                    : top is FlyoutPage flyout ? flyout.Detail
                    : null;
                if (inner == null)
                {
                    return top;
                }

                top = inner;
            }
        }
    }
}
