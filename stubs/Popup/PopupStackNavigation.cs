// Stand-in for the Rg.Plugins.Popup package (not served here): the popup stack behind
// PopupNavigation.Instance. Pushing puts a page on top and sends it Appearing; popping takes it off
// and sends Disappearing; the events fire around each step. The work runs on the main thread
// (queued there when called from another thread); misuse gives a faulted task, as an async method
// would, rather than throwing at the caller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Exceptions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    internal sealed class PopupStackNavigation : IPopupNavigation
    {
        private readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>
        /// Pages whose Parent this stack set, so it may set it again on a later push.
        /// </summary>
        private readonly HashSet<PopupPage> parented = new HashSet<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Pushing;
        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popping;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (stack)
                    return stack.ToArray();
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return OnMainThread(() =>
            {
                if (page == null)
                    throw new RGPageInvalidException("Page can not be null");
                if (PopupStack.Contains(page))
                    throw new RGPageInvalidException("The page has been pushed already. Pop or remove the page before to push it again");
                var args = new PopupNavigationEventArgs(page, animate);
                Pushing?.Invoke(this, args);
                // The popup's Navigation reaches the page it covers, so modal pushes from a popup go
                // to the app; the Parent stays after the pop for code that navigates after closing.
                if (page.Parent == null || parented.Contains(page))
                {
                    var covered = CoveredPage();
                    if (covered != null)
                    {
                        page.Parent = covered;
                        parented.Add(page);
                    }
                }
                lock (stack)
                    stack.Add(page);
                page.SendAppearing();
                Pushed?.Invoke(this, args);
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                var page = PopupStack.LastOrDefault() ?? throw new RGPopupStackInvalidException("No Page in PopupStack");
                Remove(page, animate);
            });
        }

        public Task PopAllAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                var pages = PopupStack;
                if (pages.Count == 0)
                    throw new RGPopupStackInvalidException("No Page in PopupStack");
                foreach (var page in pages.Reverse())
                    Remove(page, animate);
            });
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            return OnMainThread(() =>
            {
                if (page == null || !PopupStack.Contains(page))
                    throw new RGPageInvalidException("The page has not been pushed yet or has been removed already");
                Remove(page, animate);
            });
        }

        private void Remove(PopupPage page, bool animate)
        {
            var args = new PopupNavigationEventArgs(page, animate);
            Popping?.Invoke(this, args);
            lock (stack)
                stack.Remove(page);
            page.SendDisappearing();
            Popped?.Invoke(this, args);
        }

        /// <summary>
        /// The page on screen under the popups: the top modal page, or the main page, followed into
        /// the shown page of a navigation, tabbed or flyout page.
        /// </summary>
        private static Page CoveredPage()
        {
            var page = Application.Current?.MainPage;
            if (page == null)
                return null;
            var modals = page.Navigation.ModalStack;
            if (modals.Count > 0)
                page = modals[modals.Count - 1];
            while (true)
            {
                var inner = page is NavigationPage navigation ? navigation.CurrentPage
                    : page is TabbedPage tabbed ? tabbed.CurrentPage
                    : page is FlyoutPage flyout ? flyout.Detail
                    : null;
                if (inner == null)
                    return page;
                page = inner;
            }
        }

        private static Task OnMainThread(Action action)
        {
            if (!InvokeRequired())
            {
                try
                {
                    action();
                    return Task.CompletedTask;
                }
                catch (Exception e)
                {
                    return Task.FromException(e);
                }
            }
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// Without platform services (plain unit tests) every thread counts as the main thread.
        /// </summary>
        private static bool InvokeRequired()
        {
            try
            {
                return Device.IsInvokeRequired;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
