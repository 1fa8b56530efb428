/*
 * Holds one row of a chat list: a timestamp, a status change, or a comment with detail text.
 */
using Calbedex.Shared.Util;
using Common.Models;
using Field.Service;

namespace Field.Models
{
    public class ChatListItem
    {
        public bool IsTimeStamp { get; set; }

        public string TimestampText { get; set; }

        public bool IsStatusChange { get; set; }

        public string StatusText { get; set; }

        public APP_ViewActivityComment Comment { get; set; }

        public string DetailText { get; set; }
    }
}
