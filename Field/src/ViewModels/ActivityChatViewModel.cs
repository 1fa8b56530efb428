/*
 * Shows and sends the comment thread of one activity. LoadChatMessages fetches comments grouped by
 * day and, on the main thread, turns them into a flat list: a date row for each day, followed by
 * status-change and comment rows. SendMessage builds a post from the current text, attachments and
 * flags, appends a local copy to ChatListItems at once, sends the post, and then resets that
 * per-message state. The three-argument constructor starts in roadblock-update mode with the given
 * roadblock IDs. The public flags below are set by the page before SendMessage is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Field.Models;
using Field.Service;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace Field.ViewModels
{
    public class ActivityChatViewModel : ViewModelBase
    {
        /// <summary>
        /// These flags and IDs are copied into the next post and go back to false or 0 once
        /// SendMessage completes without an exception.
        /// </summary>
        public bool NotifyManagement;
        public bool NotifyPreviousTeam;
        public bool NotifyNextTeam;
        public bool IsNewRoadblockComment;
        public bool IsClosingRoadblockComment;
        public int ProjectRoadblockId;
        public int RoadblockId;

        /// <summary>
        /// SetChatListItems replaces this collection with a new instance, so bindings depend on the
        /// property-change notification. SendMessage instead adds to the existing instance.
        /// </summary>
        public ObservableCollection<ChatListItem> ChatListItems { get; set; } = new ObservableCollection<ChatListItem>();
        
        public readonly int ActivityId;

        private string _TextToSend { get; set; }
        public string TextToSend
        {
            get => _TextToSend;
            set
            {
                _TextToSend = value;
                OnPropertyChanged("TextToSend");
            }
        }

        private bool _IsUpdatingRoadblock { get; set; }
        public bool IsUpdatingRoadblock
        {
            get => _IsUpdatingRoadblock;
            set
            {
                _IsUpdatingRoadblock = value;
                OnPropertyChanged("IsUpdatingRoadblock");
            }
        }

        private string _StatusBarMessage { get; set; }
        public string StatusBarMessage
        {
            get => _StatusBarMessage;
            set
            {
                _StatusBarMessage = value;
                OnPropertyChanged("StatusBarMessage");
            }
        }

        private string _EditorPlaceholder { get; set; }
        public string EditorPlaceholder
        {
            get => _EditorPlaceholder;
            set
            {
                _EditorPlaceholder = value;
                OnPropertyChanged("EditorPlaceholder");
            }
        }

        private Color _StatusBarBackgroundColor { get; set; }
        public Color StatusBarBackgroundColor
        {
            get => _StatusBarBackgroundColor;
            set
            {
                _StatusBarBackgroundColor = value;
                OnPropertyChanged("StatusBarBackgroundColor");
            }
        }

        /// <summary>
        /// Files for the next message. The local chat item receives a copy made with ToList, so
        /// clearing this list after sending leaves the shown item's files in place.
        /// </summary>
        public List<APP_ActivityFile> Attachments = new List<APP_ActivityFile>();
        

        public ActivityChatViewModel(int activityId)
        {
            ActivityId = activityId;
            
            PullToRefreshCommand = new Command(async () =>
            {
                IsPullingToRefresh = true;
                await LoadChatMessages();
            });

            StatusBarBackgroundColor = Color.DarkGray;
        }

        /// <summary>
        /// Starts with roadblock editing on. ProjectRoadblockId feeds the local comment's roadblock
        /// state, and RoadblockId goes into the post.
        /// </summary>
        public ActivityChatViewModel(int activityId, int projectRoadblockId, int roadblockId)
        {
            ActivityId = activityId;
            
            PullToRefreshCommand = new Command(async () =>
            {
                IsPullingToRefresh = true;
                await LoadChatMessages();
            });

            ProjectRoadblockId = projectRoadblockId;
            RoadblockId = roadblockId;
            IsUpdatingRoadblock = true;

            StatusBarBackgroundColor = Color.DarkGray;
        }

        public async Task LoadChatMessages()
        {
            // Exceptions from the service reach the caller, because nothing here catches them or
            // sets an error status.
            List<APP_ViewActivityComments> comments = (await Services.WS.Field.GetCommentsForActivityAsync(ActivityId)).Value;
            
            //need to be on the main thread before we add list items to the observable collection
            MainThread.BeginInvokeOnMainThread(() =>
            {
                SetChatListItems(comments);
            });
        }

        private void SetChatListItems(List<APP_ViewActivityComments> viewComments)
        {
            ObservableCollection<ChatListItem> chatListItems = new ObservableCollection<ChatListItem>();

            // Each day group first adds a timestamp row formatted with "M", the month-day pattern,
            // for example "June 15" under an English culture.
            foreach (APP_ViewActivityComments viewComment in viewComments)
            {
                //add day data and time data first
                chatListItems.Add(new ChatListItem
                {
                    IsTimeStamp = true, TimestampText = viewComment.TimeStamp.ToString("M")
                });

                //get activity comment list for this time slot and organize
                foreach (APP_ViewActivityComment comment in viewComment.ActivityComments)
                {
                    // A comment whose type is neither StatusChange nor Comment is still added, but
                    // with none of its fields set.
                    ChatListItem chatListItem = new ChatListItem();
                    
                    //status change view
                    if (comment.Type == APP_ActivityCommentTypeEnum.StatusChange)
                    {
                        chatListItem.IsStatusChange = true;
                        chatListItem.StatusText = $"{comment.Username} {comment.Content}";
                    }
                    //comment view
                    else if (comment.Type == APP_ActivityCommentTypeEnum.Comment)
                    {
                        //comments that are not yours
                        if (!comment.IsOwnComment)
                            chatListItem.DetailText = $"{comment.Username} {comment.CreatedTime.ToLocalTime():t}";
                        //regular comment view
                        else
                            chatListItem.DetailText = $"{comment.CreatedTime.ToLocalTime():t}";

                        chatListItem.Comment = comment;
                    }
                    chatListItems.Add(chatListItem);
                }
            }
            ChatListItems = chatListItems;
            OnPropertyChanged("ChatListItems");
        }

        public async Task SendMessage()
        {
            // Empty or whitespace-only text sends nothing and leaves every flag and attachment as
            // it is.
            if (!string.IsNullOrWhiteSpace(TextToSend))
            {
                //asign everything to app_postactivitycomment
                APP_PostActivityComment postActivityComment = new APP_PostActivityComment
                {
                    ActivityID = ActivityId,
                    AddRoadBlock = IsNewRoadblockComment,
                    RemoveRoadBlock = IsClosingRoadblockComment,
                    RoadblockId = RoadblockId,
                    Comment = TextToSend,
                    Files = RemoveUnnecessaryFields(Attachments),
                    NotifyManagement = NotifyManagement,
                    NotifyNextTeam = NotifyNextTeam,
                    NotifyPreviousTeam = NotifyPreviousTeam
                };

                //add comment to observable collection
                APP_ViewActivityComment viewActivityComment = new APP_ViewActivityComment
                {
                    IsOwnComment = true,
                    Content = TextToSend,
                    CreatedTime = DateTime.Now,
                    Username = UserData.DisplayedName,
                    Files = Attachments.ToList(),
                    RoadblockIsActive = IsNewRoadblockComment ||
                        (ProjectRoadblockId > 0 && !IsClosingRoadblockComment),
                    ProjectRoadblockID = ProjectRoadblockId <= 0
                        ? IsNewRoadblockComment
                            ? ChatListItems.Select(x => x.Comment?.ProjectRoadblockID ?? 0).OrderByDescending(x => x).FirstOrDefault() + 1
                            : 0
                        : ++ProjectRoadblockId - 1
                };
                // The local copy counts as an active roadblock when it opens one, or when it sits
                // on an existing one it does not close. When ProjectRoadblockId is 0, a new
                // roadblock gets the highest ProjectRoadblockID shown plus one (shown IDs 1 and 3
                // give 4; none gives 1). Otherwise it gets 0 for a plain comment. A positive
                // ProjectRoadblockId such as 5 is used as is: the field becomes 6, the expression
                // gives 5, and the field is reset to 0 below.
                ChatListItems.Add(new ChatListItem
                {
                    Comment = viewActivityComment, DetailText = $"{viewActivityComment.CreatedTime:t}"
                });

                OnPropertyChanged("ChatListItems");
                
                //add to web service
                await AddCommentToActivity(postActivityComment);

                // If the post throws, the exception leaves SendMessage here. The local item stays
                // in the list, and the text, attachments and flags keep their values.
                if (IsClosingRoadblockComment)
                {
                    IsUpdatingRoadblock = false;
                }

                // The reset runs only after the post succeeds, so the next message starts with no
                // text, attachments, notifications or roadblock state.
                TextToSend = string.Empty;
                Attachments.Clear();
                NotifyManagement = NotifyNextTeam = NotifyPreviousTeam = false;
                IsNewRoadblockComment = false;
                IsClosingRoadblockComment = false;
                IsUpdatingRoadblock = false;
                ProjectRoadblockId = 0;
                RoadblockId = 0;
            }
        }

        /// <summary>
        /// A file that is already uploaded (UploadID &gt; 0, for example 12) is sent by its ID
        /// alone. A new file is sent with only its name and data. The objects are new, so the
        /// Attachments list is not changed.
        /// </summary>
        private List<APP_ActivityFile> RemoveUnnecessaryFields(List<APP_ActivityFile> attachments)
        {
            return attachments.Select(attachment => attachment.UploadID > 0 
                ? new APP_ActivityFile { UploadID = attachment.UploadID } 
                : new APP_ActivityFile {FileName = attachment.FileName, Data = attachment.Data}).ToList();
        }

        public async Task AddCommentToActivity(APP_PostActivityComment postActivityComment)
        {
            await Services.WS.Field.AddCommentToActivityAsync(postActivityComment);
        }
    }
}
