using Common.Models;

namespace Common.Views
{
    /// <summary>
    /// The 360 photo confirmed on a Photo360PreviewPage, with the data the page was opened for.
    /// </summary>
    public class Photo360PreviewPageResult
    {
        public Photo360PreviewPageResult(Photo360 photo, object dataObject)
        {
            Photo = photo;
            DataObject = dataObject;
        }

        public Photo360 Photo { get; }

        public object DataObject { get; }
    }
}
