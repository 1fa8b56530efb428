using System.Collections.Generic;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// The app's tabbed page: tabs are selected by index, a subclass may refuse a tab change
    /// (ShouldSelectTab), and tabs can carry a badge.
    /// </summary>
    public class ExtendedTabbedPage : TabbedPage
    {
        public static readonly BindableProperty BadgeProperty =
            BindableProperty.CreateAttached("Badge", typeof(string), typeof(ExtendedTabbedPage), null);

        private Page shownPage;
        private bool reverting;

        /// <summary>
        /// The color of the selected tab.
        /// </summary>
        public Color SelectedItemColor
        {
            get => SelectedTabColor;
            set => SelectedTabColor = value;
        }

        /// <summary>
        /// The tab shown when the tabs are set and no other is asked for.
        /// </summary>
        public int DefaultTabIndex { get; set; }

        /// <summary>
        /// The index of the tab shown; -1 when none.
        /// </summary>
        public int CurrentTab => CurrentPage == null ? -1 : Children.IndexOf(CurrentPage);

        public static string GetBadge(BindableObject page) => (string)page.GetValue(BadgeProperty);

        /// <summary>
        /// Whether the tab may be shown now; a subclass can refuse and select it later itself.
        /// </summary>
        public virtual bool ShouldSelectTab(int newTabIndex)
        {
            return true;
        }

        public void SetCurrentPage(int index)
        {
            if (index < 0 || index >= Children.Count)
            {
                return;
            }

            shownPage = Children[index];
            CurrentPage = Children[index];
        }

        /// <summary>
        /// Replaces the tabs and shows the default tab.
        /// </summary>
        public void SetChildren(IEnumerable<Page> pages)
        {
            shownPage = null;
            Children.Clear();
            foreach (var page in pages)
            {
                Children.Add(page);
            }

            SetCurrentPage(DefaultTabIndex < Children.Count ? DefaultTabIndex : 0);
        }

        /// <summary>
        /// Sets the badge of a tab; null or empty removes it.
        /// </summary>
        public void SetBadge(int tabIndex, string badge)
        {
            if (tabIndex >= 0 && tabIndex < Children.Count)
            {
                Children[tabIndex].SetValue(BadgeProperty, string.IsNullOrEmpty(badge) ? null : badge);
            }
        }

        protected override void OnCurrentPageChanged()
        {
            if (!reverting && CurrentPage != shownPage && CurrentPage != null && !ShouldSelectTab(Children.IndexOf(CurrentPage)))
            {
                // Refused: the tab shown before stays.
                reverting = true;
                CurrentPage = shownPage;
                reverting = false;
                return;
            }

            shownPage = CurrentPage;
            base.OnCurrentPageChanged();
        }
    }
}
