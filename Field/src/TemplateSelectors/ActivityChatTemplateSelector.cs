/*
 * Chooses which cell renders each chat list entry: timestamps, status changes, and messages split
 * by whether the comment is the user's own. The four templates are built once in the constructor
 * and reused for every item, so selecting one only returns an existing instance.
 */
using Xamarin.Forms;
using Field.Models;
using Field.Controls.Cells;

namespace Field.TemplateSelectors
{
    public class ActivityChatTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate IncomingMessageDataTemplate;
        private readonly DataTemplate OutgoingMessageDataTemplate;
        private readonly DataTemplate TimestampDataTemplate;
        private readonly DataTemplate StatusChangeDataTemplate;

        public ActivityChatTemplateSelector()
        {
            IncomingMessageDataTemplate = new DataTemplate(typeof(IncomingChatMessageCell));
            OutgoingMessageDataTemplate = new DataTemplate(typeof(OutgoingChatMessageCell));
            TimestampDataTemplate = new DataTemplate(typeof(ChatTimeStampCell));
            StatusChangeDataTemplate = new DataTemplate(typeof(ChatActivityStatusCell));
        }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var messageItem = item as ChatListItem;
            if (messageItem == null)
            {
                // An item that is not a ChatListItem gets no template.
                return null;
            }

            // Timestamp and status-change entries are tested first, so Comment is only read for
            // real message entries.
            if(messageItem.IsTimeStamp)
            {
                return TimestampDataTemplate;
            }

            if(messageItem.IsStatusChange)
            {
                return StatusChangeDataTemplate;
            }

            if (!messageItem.Comment.IsOwnComment)
            {
                return IncomingMessageDataTemplate;
            }
            return OutgoingMessageDataTemplate;
        }
    }
}
