namespace Common.Views
{
    /// <summary>
    /// How a page is dressed: as a pushed page, or dark as a modal viewer.
    /// </summary>
    public enum PageStyle
    {
        Default,
        Modal
    }
}
