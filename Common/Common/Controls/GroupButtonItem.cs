namespace Common.Controls
{
    /// <summary>
    /// One button of a ScrollableButtonGroup.
    /// </summary>
    public class GroupButtonItem
    {
        public string ID { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Free slot for the caller's own data.
        /// </summary>
        public object DataObject { get; set; }
    }
}
