namespace Common.ViewModels
{
    /// <summary>
    /// One picture of a gallery: the file or URL it is shown from, a subtitle, and the caller's data.
    /// </summary>
    public class GalleryItem
    {
        public GalleryItem(string filePath, string subTitle)
        {
            FilePath = filePath;
            SubTitle = subTitle;
        }

        public string FilePath { get; }

        public string SubTitle { get; }

        public object Data { get; set; }
    }
}
