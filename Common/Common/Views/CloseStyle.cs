namespace Common.Views
{
    /// <summary>
    /// What the button that leaves a page says: Close or Back.
    /// </summary>
    public enum CloseStyle
    {
        Close,
        Back
    }
}
