using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// One choice of an ActionSheet.
    /// </summary>
    public class ActionSheetItem
    {
        public string Label { get; set; }
        public ImageSource ImageUrl { get; set; }
        public bool IsDisabled { get; set; }
        public Color TintColor { get; set; }

        /// <summary>
        /// The choice needs a connection, e.g. picking from an online store.
        /// </summary>
        public bool RequiresInternet { get; set; }

        /// <summary>
        /// Free slot for the caller's own data.
        /// </summary>
        public object Data { get; set; }

        public ActionSheetItem(string label, ImageSource imageUrl = null, bool isDisabled = false, Color tintColor = default(Color), bool requiresInternet = false, object data = null)
        {
            Label = label;
            ImageUrl = imageUrl;
            IsDisabled = isDisabled;
            TintColor = tintColor;
            RequiresInternet = requiresInternet;
            Data = data;
        }
    }
}
