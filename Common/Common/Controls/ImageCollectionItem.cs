namespace Common.Controls
{
    /// <summary>
    /// One image of an ImageCollectionView.
    /// </summary>
    public class ImageCollectionItem
    {
        public string ImageUrl { get; set; }

        /// <summary>
        /// Free slot for the caller's own data.
        /// </summary>
        public object Data { get; set; }

        public ImageCollectionItem(string imageUrl)
        {
            ImageUrl = imageUrl;
        }
    }
}
