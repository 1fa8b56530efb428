using Xamarin.Forms;

namespace Common.Controls
{
    public class ExtendedToolbarItem : ToolbarItem
    {
        /// <summary>
        /// Why the item can't be used while it is disabled, told when it is tapped then.
        /// </summary>
        public string DisabledText { get; set; }
    }
}
