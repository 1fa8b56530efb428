namespace Field.Controls
{
    /// <summary>
    /// A video at a URL or file path.
    /// </summary>
    public class UriVideoSource : VideoSource
    {
        public string Uri { get; set; }
    }
}
