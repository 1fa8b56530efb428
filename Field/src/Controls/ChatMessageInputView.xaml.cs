/*
 * A chat input bar that re-raises the focus, tap and click events of its editor, recipient area
 * and buttons as its own events, and shows attachment views in a stack layout. Two toggle flags
 * flip on each click of the roadblock and roadblock-update buttons. Each flag change goes through
 * the OnPropertyChanged override, which recolors that button's tint and the editor frame.
 */
using Common.Controls;
using Common.Utilities;
using Field.Service;
using MR.Gestures;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatMessageInputView : ChatMessageInputFrame
	{
		public Label RecipientTextLabel => RecipientLabel;
		public event EventHandler<FocusEventArgs> EditorFocusChanged;
		public event EventHandler SendButtonClicked;
		public event EventHandler RecipientClicked;
		public event EventHandler<RoadBlockButtonEventArgs> RoadblockButtonClicked;
		public event EventHandler<RoadblockUpdateButtonEventArgs> RoadblockUpdateButtonClicked;
		public event EventHandler AttachmentButtonClicked;
		public event EventHandler CameraButtonClicked;

        /// <summary>
        /// Backing store for the roadblock toggle; the public property below raises a change
        /// notification on every set, even when the value is unchanged.
        /// </summary>
        private bool _RoadblockButtonToggled { get; set; }
        public bool RoadblockButtonToggled
        {
            get => _RoadblockButtonToggled;
            set
            {
                _RoadblockButtonToggled = value;
                // Raising the change lets the OnPropertyChanged override recolor the roadblock
                // button and editor frame.
                OnPropertyChanged();
            }
        }

        private bool _RoadblockUpdateButtonToggled { get; set; }
        public bool RoadblockUpdateButtonToggled
        {
            get => _RoadblockUpdateButtonToggled;
            set
            {
                _RoadblockUpdateButtonToggled = value;
                OnPropertyChanged();
            }
        }

		public ChatMessageInputView()
		{
			InitializeComponent();

			ChatEditor.Focused += ChatEditorFocusChanged;
			ChatEditor.Unfocused += ChatEditorFocusChanged;

			SendButton.Clicked += SendButton_Clicked;
			RecipientStackLayout.Tapped += RecipientStackLayout_Tapped;

			RoadblockButton.ButtonClicked += RoadblockButton_ButtonClicked;
            RoadblockUpdateButton.ButtonClicked += RoadblockUpdateButton_ButtonClicked;
                
                
			AttachmentButton.ButtonClicked += AttachmentButton_ButtonClicked;
			CameraButton.ButtonClicked += CameraButton_ButtonClicked;
		}

		public void UnFocusEntry()
		{
			// The null-conditional call makes this a no-op if the editor is null.
			ChatEditor?.Unfocus();
		}

		/// <summary>
		/// Detaches only the focus and send handlers; the recipient, roadblock, attachment and
		/// camera subscriptions remain attached.
		/// </summary>
		public void Dispose()
		{
			ChatEditor.Focused -= ChatEditorFocusChanged;
			ChatEditor.Unfocused -= ChatEditorFocusChanged;
			SendButton.Clicked -= SendButton_Clicked;
		}

		public void AddAttachments(List<APP_ActivityFile> activityFiles)
		{
			// A null list yields null and returns without change, and an empty list adds nothing.
			// Views are appended, so earlier attachments stay until ClearAttachments.
			IEnumerable<ActivityAttachmentView> tAccView = activityFiles?.Select(af => new ActivityAttachmentView(af));
			if (tAccView == null) return;
			foreach (ActivityAttachmentView tAvatarView in tAccView)
			{
				AttachmentsStackLayout.Children.Add(tAvatarView);
			}
		}

		public void ClearAttachments()
		{
			AttachmentsStackLayout.Children.Clear();
		}

		private void SendButton_Clicked(object sender, EventArgs e)
		{
			// Subscribers run before the editor is unfocused, so any resulting EditorFocusChanged
			// follows SendButtonClicked.
			SendButtonClicked?.Invoke(this, e);
			UnFocusEntry();
		}

        private void RoadblockUpdateButton_ButtonClicked(object sender, EventArgs e)
        {
            // The flag is flipped before building the args, so they carry the new state; false
            // becomes true and the args report true. The inner button is passed as sender, not
            // this view.
            RoadblockUpdateButtonToggled = !RoadblockUpdateButtonToggled;
            var args = new RoadblockUpdateButtonEventArgs{ RoadblockUpdateButtonToggled = RoadblockUpdateButtonToggled };
            RoadblockUpdateButtonClicked?.Invoke(sender, args);
        }

        private void RoadblockButton_ButtonClicked(object sender, EventArgs e)
        {
            RoadblockButtonToggled = !RoadblockButtonToggled;
            var args = new RoadBlockButtonEventArgs{ RoadBlockButtonToggled = RoadblockButtonToggled };
            RoadblockButtonClicked?.Invoke(sender, args);
        }

		private void AttachmentButton_ButtonClicked(object sender, EventArgs e)
		{
			AttachmentButtonClicked?.Invoke(sender, e);
		}

		private void CameraButton_ButtonClicked(object sender, EventArgs e)
		{
			CameraButtonClicked?.Invoke(sender, e);
		}

		private void ChatEditorFocusChanged(object sender, FocusEventArgs e)
		{
			EditorFocusChanged?.Invoke(this, e);
		}

		private void RecipientStackLayout_Tapped(object sender, TapEventArgs e)
		{
			RecipientClicked?.Invoke(this, e);
		}

        /// <summary>
        /// Both toggles write the same frame background, so the last change wins. With the
        /// roadblock toggle on, turning the update toggle off paints the frame grey while the
        /// roadblock button stays red.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(RoadblockButtonToggled):
                    RoadblockButton.TintColor = RoadblockButtonToggled ? Color.Red : Color.DarkGray;
                    ChatEditorFrame.BackgroundColor = RoadblockButtonToggled ? Color.FromHex("ffe4e4") : Color.FromHex("#e8e8e8");
                    break;
                case nameof(RoadblockUpdateButtonToggled):
                    RoadblockUpdateButton.TintColor = RoadblockUpdateButtonToggled ? CalbedexUtil.CalbedexGreenColor : Color.DarkGray;
                    ChatEditorFrame.BackgroundColor = RoadblockUpdateButtonToggled ? Color.FromHex("e4ffe4") : Color.FromHex("#e8e8e8");
                    break;
            }
        }
	}
}
