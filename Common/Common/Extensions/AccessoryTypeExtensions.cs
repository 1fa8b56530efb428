namespace Common.Extensions
{
    public static class AccessoryTypeExtensions
    {
        /// <summary>
        /// True gives a checkmark, false no mark.
        /// </summary>
        public static AccessoryType BoolToCheckmark(this bool isChecked)
        {
            return isChecked ? AccessoryType.Checkmark : AccessoryType.None;
        }
    }
}
