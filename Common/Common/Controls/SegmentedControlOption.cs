namespace Common.Controls
{
    /// <summary>
    /// One segment of a SegmentedControl.
    /// </summary>
    public class SegmentedControlOption
    {
        public string ID { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Image file shown in the segment, if any.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Free slot for the caller's own value.
        /// </summary>
        public string Data { get; set; }

        public SegmentedControlOption(string id, string text = null)
        {
            ID = id;
            Text = text;
        }
    }
}
