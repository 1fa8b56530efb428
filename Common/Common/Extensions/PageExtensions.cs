using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Utilities;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Common.Extensions
{
    /// <summary>
    /// Navigation that is safe to call from anywhere: it runs on the main thread, a second push or
    /// pop from the same place while one is still running is ignored (a double tap), popping an
    /// empty stack does nothing, and failures are reported instead of thrown at the caller.
    /// </summary>
    public static class PageExtensions
    {
        private static readonly HashSet<object> Navigating = new HashSet<object>();

        /// <summary>
        /// Guards the one popup stack.
        /// </summary>
        private static readonly object PopupStack = new object();

        public static Task PushAsyncFixed(this INavigation navigation, Page page, bool animated = true)
        {
            return Run(navigation, () =>
            {
                if (page == null || navigation.NavigationStack.Contains(page))
                {
                    return Task.CompletedTask;
                }

                return navigation.PushAsync(page, animated);
            });
        }

        /// <summary>
        /// Shows the page modally. With animationAware the push is dropped while another
        /// navigation from the same place is still running (a double tap); without, it is always done.
        /// </summary>
        public static Task PushModalAsyncFixed(this INavigation navigation, Page page, bool animated = true, bool animationAware = true)
        {
            Task Push()
            {
                if (page == null || navigation.ModalStack.Contains(page))
                {
                    return Task.CompletedTask;
                }

                return navigation.PushModalAsync(page, animated);
            }

            return animationAware ? Run(navigation, Push) : Run(new object(), Push);
        }

        public static Task PopModalAsyncFixed(this INavigation navigation, bool animated = true)
        {
            return Run(navigation, () => navigation.ModalStack.Count == 0 ? Task.CompletedTask : navigation.PopModalAsync(animated));
        }

        public static Task PopAsyncFixed(this INavigation navigation, bool animated = true)
        {
            return Run(navigation, () => navigation.NavigationStack.Count <= 1 ? Task.CompletedTask : navigation.PopAsync(animated));
        }

        public static Task PushPopupAsyncFixed(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return Run(PopupStack, () =>
            {
                if (page == null || PopupNavigation.Instance.PopupStack.Contains(page))
                {
                    return Task.CompletedTask;
                }

                return PopupNavigation.Instance.PushAsync(page, animate);
            });
        }

        public static Task PopPopupAsyncFixed(this INavigation navigation, bool animate = true)
        {
            return Run(PopupStack, () => PopupNavigation.Instance.PopupStack.Count == 0 ? Task.CompletedTask : PopupNavigation.Instance.PopAsync(animate));
        }

        public static Task PopAllPopupAsyncFixed(this INavigation navigation, bool animate = true)
        {
            return Run(PopupStack, () => PopupNavigation.Instance.PopupStack.Count == 0 ? Task.CompletedTask : PopupNavigation.Instance.PopAllAsync(animate));
        }

        /// <summary>
        /// Takes this popup off the popup stack, wherever it is in it.
        /// </summary>
        internal static Task RemovePopupFixed(this PopupPage page)
        {
            return Run(PopupStack, () => PopupNavigation.Instance.PopupStack.Contains(page) ? PopupNavigation.Instance.RemovePageAsync(page) : Task.CompletedTask);
        }

        /// <summary>
        /// Whether the page is still in the app's navigation: under the main page, a modal page or
        /// a popup, through navigation, tabbed and flyout pages.
        /// </summary>
        internal static bool IsInApp(this Page page)
        {
            var mainPage = Application.Current?.MainPage;
            if (page == null || mainPage == null)
            {
                return false;
            }

            var roots = new List<Page> { mainPage };
            roots.AddRange(mainPage.Navigation.ModalStack);
            roots.AddRange(PopupNavigation.Instance.PopupStack);
            var seen = new HashSet<Page>();
            var pending = new Stack<Page>(roots);
            while (pending.Count > 0)
            {
                var next = pending.Pop();
                if (next == null || !seen.Add(next))
                {
                    continue;
                }

                if (next == page)
                {
                    return true;
                }

                switch (next)
                {
                    case NavigationPage navigation:
                        foreach (var inner in navigation.Navigation.NavigationStack)
                        {
                            pending.Push(inner);
                        }

                        pending.Push(navigation.CurrentPage);
                        break;
                    case TabbedPage tabbed:
                        foreach (var inner in tabbed.Children)
                        {
                            pending.Push(inner);
                        }

                        break;
                    case CarouselPage carousel:
                        foreach (var inner in carousel.Children)
                        {
                            pending.Push(inner);
                        }

                        break;
                    case FlyoutPage flyout:
                        pending.Push(flyout.Flyout);
                        pending.Push(flyout.Detail);
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Whether the page is shown as a modal page, alone or as the root of a modal navigation page.
        /// </summary>
        internal static bool IsModalRoot(this Page page)
        {
            var modals = Application.Current?.MainPage?.Navigation?.ModalStack;
            return modals != null && modals.Any(modal => modal == page || (modal is NavigationPage navigation && navigation.RootPage == page));
        }

        private static async Task Run(object key, Func<Task> navigate)
        {
            if (key == null)
            {
                return;
            }

            lock (Navigating)
            {
                if (!Navigating.Add(key))
                {
                    return;
                }
            }

            try
            {
                if (Device.IsInvokeRequired)
                {
                    await Device.InvokeOnMainThreadAsync(navigate);
                }
                else
                {
                    await navigate();
                }
            }
            catch (Exception e)
            {
                CalbedexUtil.ReportError(e);
            }
            finally
            {
                lock (Navigating)
                {
                    Navigating.Remove(key);
                }
            }
        }
    }
}
