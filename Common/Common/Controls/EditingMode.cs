namespace Common.Controls
{
    /// <summary>
    /// What a stroke on an EditableImage does.
    /// </summary>
    public enum EditingMode
    {
        None,
        /// <summary>Free lines on an empty canvas; saved cropped to what was drawn.</summary>
        Signature,
        /// <summary>Free lines over the photo.</summary>
        FreeDraw
    }
}
