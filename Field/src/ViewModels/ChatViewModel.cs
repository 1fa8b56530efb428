/*
 * Loads an activity's comments from the web service and flattens them into one bindable list,
 * where each comment group gets a timestamp header followed by its status changes and comments.
 * Pull-to-refresh reloads the list, and posting a comment is passed straight to the web service.
 */
using Common.Utilities;
using Common.ViewModels;
using Field.Models;
using Field.Service;
using static Field.Services.WS;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Field.ViewModels
{
    public class ChatViewModel : ViewModelBase
    {
        public readonly int ActivityId;

        public string TextToSend { get; set; }

        public ObservableCollection<ChatListItem> ChatListItems { get; set; } = new ObservableCollection<ChatListItem>();

        public ChatViewModel(int activityId)
        {
            ActivityId = activityId;
            // The refresh flag is set before loading the latest messages.
            PullToRefreshCommand = new Command(async () =>
            {
                IsPullingToRefresh = true;

                // Load the latest messages.
                await LoadChatMessages();
            });
        }
        /// <summary>
        /// The service call runs off the UI thread; the bound collection is only replaced on the
        /// main thread.
        /// </summary>
        public async Task LoadChatMessages()
        {
            ResponseListAPP_ViewActivityComments response = await global::Field.Services.WS.Field.GetCommentsForActivityAsync(ActivityId);
            var viewComments = response.Value;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                SetChatListItems(viewComments);
            });
        }

        /// <summary>
        /// Builds a new collection and swaps it in whole instead of editing the bound one. The "M"
        /// format gives the month-and-day pattern for each group header.
        /// </summary>
        private void SetChatListItems(List<APP_ViewActivityComments> viewComments)
        {
            ObservableCollection<ChatListItem> collection = new ObservableCollection<ChatListItem>();
            foreach (var viewComment in viewComments)
            {
                collection.Add(new ChatListItem
                {
                    IsTimeStamp = true,
                    TimestampText = viewComment.TimeStamp.ToString("M")
                });

                foreach (var comment in viewComment.ActivityComments)
                {
                    ChatListItem chatListItem = new ChatListItem();

                    if (comment.Type == APP_ActivityCommentTypeEnum.StatusChange)
                    {
                        chatListItem.IsStatusChange = true;
                        chatListItem.StatusText = comment.Username + " " + comment.Content;
                    }
                    else if (comment.Type == APP_ActivityCommentTypeEnum.Comment)
                    {
                        // Own comments show only the local time; other people's are prefixed with
                        // the username.
                        chatListItem.DetailText = comment.IsOwnComment ? comment.CreatedTime.ToLocalTime().ToString("t") : comment.Username + " " + comment.CreatedTime.ToLocalTime().ToString("t");
                        chatListItem.Comment = comment;
                    }
                    // Comments of any other type are still added, as an empty entry.
                    collection.Add(chatListItem);
                }
            }

            ChatListItems = collection;
            OnPropertyChanged(nameof(ChatListItems));
        }

        /// <summary>
        /// The chat list is not reloaded here; call LoadChatMessages afterwards to show the new
        /// comment.
        /// </summary>
        public async Task AddCommentToActivity(APP_PostActivityComment postActivityComment)
        {
            await global::Field.Services.WS.Field.AddCommentToActivityAsync(postActivityComment);
        }
    }
}
