/*
 * Runs a chat screen for one activity where the user writes comments, opens or updates roadblocks,
 * picks recipients and attaches files or photos, with the view model holding all message and draft
 * state. Both constructors build the view model, attach handlers to the input control and start
 * SetupUI off the UI thread. SetupUI loads messages, then on the main thread sets the status bar,
 * placeholder and focus for the chosen mode and scrolls. Handlers from the input control, popups
 * and pickers write into the view model and mirror changes in the input control. Sending resets
 * both and raises RoadblocksChanged when a roadblock was being created or closed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.Views.Popups;
using Field.Controls;
using Field.Models;
using Field.ModuleFileStore.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using Grid = Xamarin.Forms.Grid;

namespace Field.Views
{
    /// <summary>
    /// Page for management of chat messages connected to an activity
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityChatPage
    {
        /// <summary>
        /// Created in the constructor and used as BindingContext, so the XAML bindings and every
        /// handler here share this one instance.
        /// </summary>
        private readonly ViewModels.ActivityChatViewModel ViewModel;
        /// <summary>
        /// Bound one way to source, so a binding copies this page's value out to its source.
        /// LayoutChildren reads it as the height to lay out in while the editor has focus.
        /// </summary>
        public static readonly BindableProperty KeyboardOffsetProperty = BindableProperty.Create(nameof(KeyboardOffset), typeof(double), typeof(ActivityChatPage), 0d, BindingMode.OneWayToSource);

        /// <summary>
        /// True while the chat editor has focus; set only by the focus handler and read by
        /// LayoutChildren.
        /// </summary>
        private bool Offset;
        public double KeyboardOffset
        {
            get { return (double)GetValue(KeyboardOffsetProperty); }
            private set { SetValue(KeyboardOffsetProperty, value); }
        }

        /// <summary>
        /// Built on each read so it shows the view model's current roadblock id, for example
        /// "Updating roadblock #42".
        /// </summary>
        private string UpdatingRoadblock => string.Format("Updating roadblock #{0}", ViewModel.ProjectRoadblockId);
        /// <summary>
        /// Localized once per page. Page_ItemsSelected matches popup items by these exact strings,
        /// so the popup names and the comparisons must come from the same fields.
        /// </summary>
        private readonly string ManagmentText = L.UT("Management");
        private readonly string PreviousTeamText = L.UT("Previous team");
        private readonly string NextTeamText = L.UT("Next team");
        private readonly string CreatingNewCommentText = L.UT("Creating new comment");
        private readonly string CreatingNewRoadblockText = L.UT("Creating new roadblock");
        private readonly string WriteACommentText = L.UT("Write a comment");
        private readonly string DescribeTheRoadblockText = L.UT("Describe the roadblock");
        private readonly string AddCommentToRoadblockText = L.UT("Add comment to roadblock");

        /// <summary>
        /// Triggered when roadblocks have changed
        /// </summary>
        public event System.EventHandler RoadblocksChanged;

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="activityId"></param>
        /// <param name="newComment"></param>
        /// <param name="newRoadblock"></param>
        public ActivityChatPage(int activityId, bool newComment = false, bool newRoadblock = false)
        {
            // The view model must exist and be bound before InitializeComponent so the XAML
            // bindings find their properties.
            ViewModel = new ViewModels.ActivityChatViewModel(activityId);
            BindingContext = ViewModel;
            InitializeComponent();

            ChatMessageInput.EditorFocusChanged += ChatMessageInput_EditorFocusChanged;
            ChatMessageInput.SendButtonClicked += SendButtonClicked;
            ChatMessageInput.RecipientClicked += ChatMessageInput_RecipientClicked;
            ChatMessageInput.RoadblockButtonClicked += ChatMessageInput_RoadblockButtonClicked;
            ChatMessageInput.RoadblockUpdateButtonClicked += ChatMessageInput_RoadblockUpdateButtonClicked;
            ChatMessageInput.AttachmentButtonClicked += ChatMessageInput_AttachmentButtonClicked;
            ChatMessageInput.CameraButtonClicked += ChatMessageInput_CameraButtonClicked;

            Title = L.UT("Logs and messages");
            // SetupUI runs on a worker thread so loading messages does not block construction; it
            // moves its own UI work to the main thread.
            Task.Run(() => SetupUI(0, newComment, newRoadblock));
        }



        /// <summary>
        /// Initialize
        /// </summary>
        public ActivityChatPage(int activityId, int projectRoadblockId, int roadblockId)
        {
            // Opens the chat on an existing roadblock, so the view model is given both roadblock
            // ids.
            ViewModel = new ViewModels.ActivityChatViewModel(activityId, projectRoadblockId, roadblockId);
            BindingContext = ViewModel;
            InitializeComponent();

            ChatMessageInput.EditorFocusChanged += ChatMessageInput_EditorFocusChanged;
            ChatMessageInput.SendButtonClicked += SendButtonClicked;
            ChatMessageInput.RecipientClicked += ChatMessageInput_RecipientClicked;
            ChatMessageInput.RoadblockButtonClicked += ChatMessageInput_RoadblockButtonClicked;
            ChatMessageInput.RoadblockUpdateButtonClicked += ChatMessageInput_RoadblockUpdateButtonClicked;
            ChatMessageInput.AttachmentButtonClicked += ChatMessageInput_AttachmentButtonClicked;
            ChatMessageInput.CameraButtonClicked += ChatMessageInput_CameraButtonClicked;

            Title = L.UT("Logs and messages");
            // Passes newComment true with a non-zero id, which puts SetupUI in its green "updating
            // roadblock" mode and scrolls to that roadblock's last message.
            Task.Run(() => SetupUI(projectRoadblockId, true));
        }

        /// <summary>
        /// Updates chat
        /// </summary>
        /// <returns></returns>
        public async Task Update() { await SetupUI(); }

        /// <summary>
        /// Setup UI
        /// </summary>
        /// <param name="projectRoadblockId"></param>
        /// <param name="newComment"></param>
        /// <param name="newRoadblock"></param>
        /// <returns></returns>
        private async Task SetupUI(int projectRoadblockId = 0, bool newComment = false, bool newRoadblock = false)
        {
            // Messages are loaded before any UI change so the scroll at the end finds the loaded
            // items.
            await ViewModel.LoadChatMessages();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // With no flags the page defaults to comment mode but does not focus the editor,
                // so the keyboard stays closed.
                if (!newComment && !newRoadblock)
                {
                    ViewModel.StatusBarMessage = CreatingNewCommentText;
                    ViewModel.EditorPlaceholder = WriteACommentText;
                }

                // A non-zero roadblock id separates a plain new comment from a comment added to an
                // existing roadblock.
                if (newComment && projectRoadblockId == 0)
                {
                    ViewModel.StatusBarMessage = CreatingNewCommentText;
                    ViewModel.EditorPlaceholder = WriteACommentText;
                    ChatMessageInput.ChatEditor.Focus();
                }

                if (newComment && projectRoadblockId > 0)
                {
                    ViewModel.StatusBarMessage = UpdatingRoadblock;
                    ViewModel.EditorPlaceholder = AddCommentToRoadblockText;
                    ViewModel.StatusBarBackgroundColor = Color.Green;
                    ChatMessageInput.ChatEditor.Focus();
                }

                // Checked last, so if both flags are true the roadblock settings overwrite the
                // comment ones. The button and the view model flag are set together so the input
                // control and the send logic agree.
                if (newRoadblock)
                {
                    ChatMessageInput.RoadblockButtonToggled = ViewModel.IsNewRoadblockComment = true;
                    ViewModel.StatusBarMessage = CreatingNewRoadblockText;
                    ViewModel.StatusBarBackgroundColor = Color.Red;
                    ViewModel.EditorPlaceholder = DescribeTheRoadblockText;
                    ChatMessageInput.ChatEditor.Focus();
                }

                // The scroll runs 250 ms after the status bar, placeholder and focus changes
                // above.
                await Task.Delay(250);

                // A non-zero id scrolls to that roadblock's latest message; otherwise the list
                // goes to its end. Example: the second constructor with id 7 scrolls to the last
                // item whose comment has ProjectRoadblockID 7.
                if (projectRoadblockId != 0)
                {
                    ScrollToRoadblockMessage(projectRoadblockId);
                }
                else
                {
                    ScrollToLastMessage();
                }
            });
        }

        /// <summary>
        /// Dispose of event handlers
        /// </summary>
        public override void DisposePage()
        {
            // Detaches the editor-focus, send, recipient and both roadblock handlers attached in
            // the constructors.
            base.DisposePage();

            ChatMessageInput.EditorFocusChanged -= ChatMessageInput_EditorFocusChanged;
            ChatMessageInput.SendButtonClicked -= SendButtonClicked;
            ChatMessageInput.RecipientClicked -= ChatMessageInput_RecipientClicked;
            ChatMessageInput.RoadblockButtonClicked -= ChatMessageInput_RoadblockButtonClicked;
            ChatMessageInput.RoadblockUpdateButtonClicked -= ChatMessageInput_RoadblockUpdateButtonClicked;
        }

        /// <summary>
        /// Chat editor focus changed event
        /// </summary>
        private void ChatMessageInput_EditorFocusChanged(object sender, FocusEventArgs e)
        {
            // Marshalled to the main thread because the handler changes layout.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (e.IsFocused)
                {
                    Offset = true;
                    // ForceLayout makes LayoutChildren run again, and it now sees Offset true.
                    ForceLayout();
                    await Task.Delay(250);
                }
                else
                {
                    Offset = false;
                    // -1 clears any explicit height request so the page returns to its automatic
                    // size.
                    HeightRequest = -1;
                    ForceLayout();
                    await Task.Delay(250);
                }
            });
        }

        /// <summary>
        /// Called when changes are made to the layout
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Replaces the available height only while the editor is focused and an offset is
            // known. Example: a full height of 800 and KeyboardOffset 450 lay the children out in
            // 450, which keeps the input above the keyboard. An offset of 0 leaves the full
            // height.
            if (Offset && KeyboardOffset > 0)
                height = KeyboardOffset;

            base.LayoutChildren(x, y, width, height);
        }

        /// <summary>
        /// Recipient clicked event
        /// </summary>
        private async void ChatMessageInput_RecipientClicked(object sender, System.EventArgs e)
        {
            // The checkboxes start from the view model's current recipients so reopening the popup
            // shows earlier choices.
            var items = new List<ListItem>
            {
                new ListItem { Name = ManagmentText, Checked = ViewModel.NotifyManagement, MatchName = "ManagmentText" },
                new ListItem { Name = PreviousTeamText, Checked = ViewModel.NotifyPreviousTeam },
                new ListItem { Name = NextTeamText, Checked = ViewModel.NotifyNextTeam },
            };

            // Search is hidden and checked items sort first; the choice is applied only through
            // the accept button.
            var popup = new SelectItemPopupPage(L.UT("Send to"), items, new SelectItemPopupPage.Configuration { OrderBy = Common.ViewModels.SortType.Checked, ShowCancelButton = true, ShowAcceptButton = true, ShowSearchBar = false });
            // These three handlers are attached for each popup and removed in Page_Popped so the
            // popup does not keep this page's handlers.
            popup.ItemsSelected += Page_ItemsSelected;
            popup.Cancelled += Page_Cancelled;
            popup.Popped += Page_Popped;

            await Navigation.PushPopupAsyncFixed(popup, true);
        }

        /// <summary>
        /// Roadblock button clicked event
        /// </summary>
        private void ChatMessageInput_RoadblockButtonClicked(object sender, RoadBlockButtonEventArgs e)
        {
            // Toggling on gives red roadblock mode; toggling off returns to gray comment mode with
            // the comment placeholder.
            ViewModel.IsNewRoadblockComment = e.RoadBlockButtonToggled;
            ViewModel.StatusBarBackgroundColor = e.RoadBlockButtonToggled ? Color.Red : Color.Gray;
            ViewModel.StatusBarMessage = ViewModel.IsNewRoadblockComment ? CreatingNewRoadblockText : CreatingNewCommentText;
            ViewModel.EditorPlaceholder = ViewModel.IsNewRoadblockComment ? DescribeTheRoadblockText : WriteACommentText;
        }

        /// <summary>
        /// Roadblock update button clicked event
        /// </summary>
        private void ChatMessageInput_RoadblockUpdateButtonClicked(object sender, RoadblockUpdateButtonEventArgs e)
        {
            // Only records the flag; SendButtonClicked reads it to decide whether to raise
            // RoadblocksChanged.
            ViewModel.IsClosingRoadblockComment = e.RoadblockUpdateButtonToggled;
        }

        /// <summary>
        /// Attachment button clicked event
        /// </summary>
        private async void ChatMessageInput_AttachmentButtonClicked(object sender, System.EventArgs e)
        {
            // Android and other platforms use different icons for the same "Choose from Box"
            // action.
            var chooseFromBoxItem = new ActionSheetItem(L.T("Choose from Box"), Device.RuntimePlatform == Device.Android ? "TabFileStoreSelected.png" : "TabFileStore.png");
            var photoGallery = new ActionSheetItem(L.T("Photo library"), "Photos.png");

            var popup = await ActionSheet.Show(new List<ActionSheetItem> { photoGallery, chooseFromBoxItem });

            // Matches the chosen item by reference against the two items built above; any other
            // result, such as dismissing the sheet, does nothing.
            if (popup == chooseFromBoxItem)
            {
                var page = new ModuleFileStore.Views.FolderPage(Service.APP_FileStoreFolderTypeEnum.Files, null,
                  (file) =>
                  {
                      // Data carries the Box upload id so AddAttachmentsFromBox can read it back
                      // with an int cast.
                      var documentFile = new Common.Models.DocumentFile
                      {
                          Caption = file.Filename,
                          OriginalPath = file.GetURL(),
                          ThumbnailPath = file.ThumbnailURL,
                          IsDeletable = true,
                          IsEditable = false,
                          Data = file.UploadID,
                          OverlayImage = "FileStoreGray.png"
                      };
                      AddAttachmentsFromBox(documentFile.LYield());
                      // Returns true to the folder page after the file has been added.
                      return true;
                  });

                await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page), true, false);
            }
            else if (popup == photoGallery)
            {
                // The picked photos arrive as document files and go through AddAttachments.
                FileUtilities.PickPhoto(AddAttachments);
            }
        }

        /// <summary>
        /// Camera button clicked event
        /// </summary>
        private async void ChatMessageInput_CameraButtonClicked(object sender, System.EventArgs e)
        {
            // Stops when camera permission is refused and shows the platform's denied alert
            // instead of opening the camera page.
            if (!await Common.DependencyServices.PermissionUtil.RequestPermission(Common.DependencyServices.Permission.Camera))
            {
                Common.DependencyServices.PermissionUtil.ShowPermissionDeniedAlert(Common.DependencyServices.Permission.Camera);
                return;
            }

            var page = new AddChatAttachmentPhotoPage(AddPhotoAttachmets);
            await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page), true, false);
        }

        /// <summary>
        /// Uses the edited image path for URL, thumbnail and file name, and carries the image bytes
        /// in Data.
        /// </summary>
        private void AddPhotoAttachmets(List<Common.Models.PhotoFile> photoFiles)
        {
            var attachments = photoFiles.Select(photoFile => new Service.APP_ActivityFile()
            { URL = photoFile.EditedImagePath, ThumbnailURL = photoFile.EditedImagePath, FileName = System.IO.Path.GetFileName(photoFile.EditedImagePath), Extension = photoFile.FileExtension, Data = photoFile.FileBytes }).ToList();

            // Each attachment goes both to the input control for display and to the view model
            // list that sending uses, so both show the same files.
            ChatMessageInput.AddAttachments(attachments.ToList());
            ViewModel.Attachments.AddRange(attachments);
        }

        /// <summary>
        /// Add attachments
        /// </summary>
        private void AddAttachments(List<Common.Models.DocumentFile> documentFiles)
        {
            // Local picks carry their bytes in Data and use the original path as URL and
            // thumbnail.
            var attachments = documentFiles.Select(documentFile => new Service.APP_ActivityFile()
            { URL = documentFile.OriginalPath, ThumbnailURL = documentFile.OriginalPath, FileName = System.IO.Path.GetFileName(documentFile.OriginalPath), Extension = documentFile.FileExtension, Data = documentFile.FileBytes }).ToList();

            ChatMessageInput.AddAttachments(attachments.ToList());
            ViewModel.Attachments.AddRange(attachments);
        }

        private void AddAttachmentsFromBox(List<Common.Models.DocumentFile> documentFiles)
        {
            // Box files carry no bytes, only the UploadID from Data. The int cast throws
            // InvalidCastException if Data holds anything but a boxed int, which the Box picker
            // callback always supplies.
            var attachments = documentFiles.Select(documentFile => new Service.APP_ActivityFile()
            { URL = documentFile.OriginalPath, ThumbnailURL = documentFile.OriginalPath, FileName = System.IO.Path.GetFileName(documentFile.OriginalPath), Extension = documentFile.FileExtension, UploadID = (int)documentFile.Data }).ToList();
            ChatMessageInput.AddAttachments(attachments);
            ViewModel.Attachments.AddRange(attachments);
        }

        /// <summary>
        /// Cancelled event
        /// </summary>
        private void Page_Cancelled(object sender, System.EventArgs e)
        {
            Navigation.PopPopupAsyncFixed(true);
        }

        /// <summary>
        /// Popup items selected event
        /// </summary>
        private void Page_ItemsSelected(object sender, List<ListItem> e)
        {
            // The popup is closed first; the checked items are already in e.
            Navigation.PopPopupAsyncFixed(true);

            var notifyManagement = false;
            var notifyNextTeam = false;
            var notifyPreviousTeam = false;

            // Only checked items arrive, so each flag starts false and any group not listed is
            // turned off. Names outside the three texts are ignored.
            foreach (var item in e)
            {
                if (item.Name == ManagmentText)
                    notifyManagement = true;
                else if (item.Name == NextTeamText)
                    notifyNextTeam = true;
                else if (item.Name == PreviousTeamText)
                    notifyPreviousTeam = true;
            }

            ViewModel.NotifyManagement = notifyManagement;
            ViewModel.NotifyNextTeam = notifyNextTeam;
            ViewModel.NotifyPreviousTeam = notifyPreviousTeam;
            // Aggregate with no seed throws on an empty sequence, hence the count check. Example:
            // Management and Next team checked give "Management, Next team".
            ChatMessageInput.RecipientTextLabel.Text = e.Count > 0 ? e.Select(item => item.Name).Aggregate((a, b) => a + ", " + b) : string.Empty;
        }

        /// <summary>
        /// Popup popped event
        /// </summary>
        private void Page_Popped(object sender, System.EventArgs e)
        {
            // The sender is always the popup these handlers were attached to in
            // ChatMessageInput_RecipientClicked.
            var popup = (SelectItemPopupPage)sender;
            popup.ItemsSelected -= Page_ItemsSelected;
            popup.Popped -= Page_Popped;
            popup.Cancelled -= Page_Cancelled;
        }

        /// <summary>
        /// Send button clicked event
        /// </summary>
        private async void SendButtonClicked(object sender, System.EventArgs e)
        {
            // Listeners are told after the send, so what they reload holds the roadblock. They
            // only learn that roadblocks may have changed.
            var roadblocksChanged = ViewModel.IsClosingRoadblockComment || ViewModel.IsNewRoadblockComment;

            await ViewModel.SendMessage();

            if (roadblocksChanged)
            {
                RoadblocksChanged?.Invoke(this, System.EventArgs.Empty);
            }

            // After sending, the page returns to plain comment mode with a gray status bar.
            ViewModel.EditorPlaceholder = WriteACommentText;
            ViewModel.StatusBarMessage = CreatingNewCommentText;
            ViewModel.StatusBarBackgroundColor = Color.Gray;

            // The input control is reset on the main thread because this code may continue on
            // another thread after the await.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ChatMessageInput.RecipientTextLabel.Text = string.Empty;
                ChatMessageInput.RoadblockButtonToggled = false;
                ChatMessageInput.RoadblockUpdateButtonToggled = false;
                ChatMessageInput.ClearAttachments();
                // Animated here so the new message slides into view; SetupUI scrolls without
                // animation.
                ScrollToLastMessage(true);
            });
        }

        /// <summary>
        /// Scrolls list view to last message
        /// </summary>
        private void ScrollToLastMessage(bool animate = false)
        {
            // If ChatListItems is null or empty the target is null.
            MessageListView.ScrollTo(ViewModel.ChatListItems?.LastOrDefault(), ScrollToPosition.End, animate);
        }

        /// <summary>
        /// Scrolls to roadblock message
        /// </summary>
        private void ScrollToRoadblockMessage(int projectRoadblockId, bool animate = false)
        {
            // Takes the last matching item, so it shows the newest message of the roadblock. Items
            // without a Comment give null, which never equals the id and is skipped.
            MessageListView.ScrollTo(ViewModel.ChatListItems?.LastOrDefault(item =>
            {
                return item.Comment?.ProjectRoadblockID == projectRoadblockId;
            }), ScrollToPosition.End, animate);
        }
    }
}
