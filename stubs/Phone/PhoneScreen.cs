// Stand-in for Xamarin.Forms.Platform.Android's activity and platform (LoadApplication and the page
// renderers): shows an Application on a 360 x 640 screen that nobody sees. It marks the elements of
// shown pages as having a platform (so they measure and lay out), lays out the page on top at the
// screen size, starts the application, sends Appearing/Disappearing as pages are shown and hidden
// (main page, navigation pushes and pops, modal pages, tab and flyout changes) and handles the back
// button as Android does.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Stubs.Phone
{
    public static class PhoneScreen
    {
        private static readonly ConditionalWeakTable<Element, object> Hooked = new ConditionalWeakTable<Element, object>();
        private static readonly Dictionary<Element, Page> PagesBeforeChange = new Dictionary<Element, Page>();
        private static Page rootBeforeModal;

        /// <summary>The application shown, once Load has run.</summary>
        public static Application Application { get; private set; }

        /// <summary>The page that fills the screen: the top modal page, else the main page.</summary>
        public static Page RootPage
        {
            get
            {
                var app = Application;
                if (app?.MainPage == null)
                {
                    return null;
                }

                return app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            }
        }

        /// <summary>The innermost page shown: the root page, through navigation, tabbed and flyout pages.</summary>
        public static Page TopPage
        {
            get
            {
                var page = RootPage;
                while (true)
                {
                    var inner = ShownChild(page);
                    if (inner == null)
                    {
                        return page;
                    }

                    page = inner;
                }
            }
        }

        /// <summary>
        /// Shows the application as Android's LoadApplication and the activity's start do: makes it
        /// Application.Current, starts it (OnStart), then shows its main page. Runs on the calling
        /// thread, which becomes the main thread.
        /// </summary>
        public static void Load(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            PhoneMainThread.Invoke(() =>
            {
                var previous = Application;
                if (previous != application)
                {
                    if (previous != null)
                    {
                        previous.PropertyChanging -= OnApplicationPropertyChanging;
                        previous.PropertyChanged -= OnApplicationPropertyChanged;
                        previous.ModalPushing -= OnModalPushing;
                        previous.ModalPushed -= OnModalPushed;
                        previous.ModalPopped -= OnModalPopped;
                    }

                    application.PropertyChanging += OnApplicationPropertyChanging;
                    application.PropertyChanged += OnApplicationPropertyChanged;
                    application.ModalPushing += OnModalPushing;
                    application.ModalPushed += OnModalPushed;
                    application.ModalPopped += OnModalPopped;
                }

                if (previous == null)
                {
                    // Popups are shown over the page they cover, as pages are.
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.Pushing += (sender, e) => Show(e.Page, false);
                }

                Application = application;
                Application.Current = application;
                application.SendStart();
                Show(application.MainPage);
            });
        }

        /// <summary>
        /// The Android back button: the page on top handles it first (a navigation page pops);
        /// otherwise a modal page is popped. False when nothing handled it (the app would go to the
        /// background). Runs on the calling thread as the main thread; pump afterwards to finish the pop.
        /// </summary>
        public static bool PressBack()
        {
            var handled = false;
            PhoneMainThread.Invoke(() =>
            {
                var root = RootPage;
                if (root == null)
                {
                    return;
                }

                if (root.SendBackButtonPressed())
                {
                    handled = true;
                    return;
                }

                if (Application.MainPage.Navigation.ModalStack.Count > 0)
                {
                    _ = Application.MainPage.Navigation.PopModalAsync();
                    handled = true;
                }
            });
            return handled;
        }

        private static void Show(Page root, bool appearing = true)
        {
            if (root == null)
            {
                return;
            }

            Attach(root);
            var screen = Device.Info.ScaledScreenSize;
            root.Layout(new Rectangle(0, 0, screen.Width, screen.Height));
            root.ForceLayout();
            if (appearing)
            {
                root.SendAppearing();
            }
        }

        private static void OnApplicationPropertyChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                PagesBeforeChange[Application] = Application.MainPage;
            }
        }

        private static void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage))
            {
                return;
            }

            var old = TakePageBeforeChange(Application);
            if (old != null && old != Application.MainPage)
            {
                old.SendDisappearing();
                DropModalPages();
            }

            Show(RootPage);
        }

        /// <summary>
        /// As Android's platform does when a new main page is set (a new navigation model): the
        /// modal pages shown over the old main page go with it.
        /// </summary>
        private static void DropModalPages()
        {
            var navigation = Application.MainPage?.Navigation;
            Application.ModalPopped -= OnModalPopped;
            try
            {
                while (navigation != null && navigation.ModalStack.Count > 0)
                {
                    var modal = navigation.ModalStack[navigation.ModalStack.Count - 1];
                    _ = navigation.PopModalAsync(false);
                    if (navigation.ModalStack.LastOrDefault() == modal)
                    {
                        break;
                    }

                    modal.SendDisappearing();
                }
            }
            finally
            {
                Application.ModalPopped += OnModalPopped;
            }
        }

        private static void OnModalPushing(object sender, ModalPushingEventArgs e)
        {
            rootBeforeModal = RootPage;
        }

        private static void OnModalPushed(object sender, ModalPushedEventArgs e)
        {
            var below = rootBeforeModal;
            rootBeforeModal = null;
            if (below != null && below != e.Modal)
            {
                below.SendDisappearing();
            }

            Show(e.Modal);
        }

        private static void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            e.Modal.SendDisappearing();
            Show(RootPage);
        }

        /// <summary>Gives the element and everything under it a platform, now and as they are added.</summary>
        private static void Attach(Element root)
        {
            Enable(root);
            if (Hooked.TryAdd(root, null))
            {
                root.DescendantAdded += (sender, e) => Enable(e.Element);
            }
        }

        private static void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }

            if ((element is NavigationPage || element is TabbedPage || element is CarouselPage || element is FlyoutPage)
                && Hooked.TryAdd(element, null))
            {
                element.PropertyChanging += OnContainerPropertyChanging;
                element.PropertyChanged += OnContainerPropertyChanged;
            }

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Enable(child);
            }
        }

        private static bool IsShownChildProperty(string name) =>
            name == nameof(NavigationPage.CurrentPage) || name == nameof(FlyoutPage.Detail);

        private static void OnContainerPropertyChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
        {
            if (IsShownChildProperty(e.PropertyName))
            {
                PagesBeforeChange[(Page)sender] = ShownChild((Page)sender);
            }
        }

        private static void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsShownChildProperty(e.PropertyName))
            {
                return;
            }

            var container = (Page)sender;
            var old = TakePageBeforeChange(container);
            var shown = ShownChild(container);
            if (!IsShown(container) || old == shown)
            {
                return;
            }

            old?.SendDisappearing();
            if (shown != null)
            {
                Enable(shown);
                RootPage?.ForceLayout();
                shown.SendAppearing();
            }
        }

        private static Page TakePageBeforeChange(Element changed)
        {
            if (PagesBeforeChange.TryGetValue(changed, out var page))
            {
                PagesBeforeChange.Remove(changed);
            }

            return page;
        }

        /// <summary>The child page a container shows now, or null for a page that holds no pages.</summary>
        private static Page ShownChild(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    return navigation.CurrentPage;
                case TabbedPage tabbed:
                    return tabbed.CurrentPage;
                case CarouselPage carousel:
                    return carousel.CurrentPage;
                case FlyoutPage flyout:
                    return flyout.Detail;
                default:
                    return null;
            }
        }

        private static bool IsShown(Page page)
        {
            var root = RootPage;
            while (page != null)
            {
                if (page == root)
                {
                    return true;
                }

                var parent = page.Parent as Page;
                if (parent == null || ShownChild(parent) != page)
                {
                    return false;
                }

                page = parent;
            }

            return false;
        }
    }
}
