using Common.Controls;
using Xamarin.Forms;

namespace Field.Controls
{
    /// <summary>
    /// Custom frame which is used for input fields
    /// </summary>
    public class ChatMessageInputFrame : ExtendedFrame
    {
        /// <summary>
        /// Adds nothing to ExtendedFrame; it exists as a distinct type for input fields.
        /// </summary>
        public ChatMessageInputFrame()
        {
        }
    }
}
