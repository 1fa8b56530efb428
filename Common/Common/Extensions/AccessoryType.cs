namespace Common.Extensions
{
    /// <summary>
    /// The mark drawn at the end of a list or form row.
    /// </summary>
    public enum AccessoryType
    {
        None = 0,
        Disclosure,
        DetailDisclosure,
        DisclosureButton,
        Checkmark,
        NoCheckmark,
        Add,

        // Other spellings the callers use for the same marks.
        NONE = None,
        NoAccessory = None,
        CheckMark = Checkmark
    }
}
