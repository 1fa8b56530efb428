using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A list view whose cells are kept per item.
    /// </summary>
    public class ExtendedListView : ListView
    {
        public ExtendedListView() : base(ListViewCachingStrategy.RetainElement)
        {
        }

        public ExtendedListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
        }
    }
}
