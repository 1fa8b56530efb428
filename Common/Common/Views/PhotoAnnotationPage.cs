using Common.Controls;

namespace Common.Views
{
    /// <summary>
    /// The page where a photo is drawn on; while it is the top modal page, new registration pages
    /// are pushed over it rather than over the page that opened it.
    /// </summary>
    public class PhotoAnnotationPage : ExtendedContentPage
    {
    }
}
