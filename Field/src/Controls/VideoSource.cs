namespace Field.Controls
{
    /// <summary>
    /// Where a VideoPlayer gets its video from.
    /// </summary>
    public abstract class VideoSource
    {
        public static VideoSource FromUri(string uri)
        {
            return new UriVideoSource { Uri = uri };
        }
    }
}
