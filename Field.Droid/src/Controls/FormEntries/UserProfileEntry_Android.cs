/*
 * Shows a user row with name, email, an optional notification badge and a disclosure arrow. Click
 * and long press are forwarded to the entry's Clicked and LongPressed actions. The row is drawn
 * from the entry's value when it is bound and redrawn on the main thread whenever ValueChanged
 * fires. The editor action listener always reports the action as unhandled.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Common.Controls.Form;
using Field.Controls.Form;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Field.Droid.Controls.FormEntries
{
    class UserProfileEntry_Android : LinearLayout, TextView.IOnEditorActionListener, IFormViewEntry
    {
        UserProfileEntry Entry;
        TextView NameLabel;
        TextView EmailLabel;
        ImageView BadgeImage;
        ImageView AccessoryImage;

        protected UserProfileEntry_Android(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        public UserProfileEntry_Android(Context context) : base(context)
        {
            Init();
        }

        public UserProfileEntry_Android(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public UserProfileEntry_Android(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public UserProfileEntry_Android(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        public UserProfileEntry_Android(Context context, UserProfileEntry entry) : base(context)
        {
            Init();
            SetEntry(entry);
        }

        /// <summary>
        /// The badge and arrow drawables are fixed here, so only their visibility depends on the
        /// data.
        /// </summary>
        void Init()
        {
            Inflate(Context, Resource.Layout.form_entry_userprofile, this);
            // LongClickable is set so the view reports long presses to OnLongClick.
            LongClickable = true;
            NameLabel = FindViewById<TextView>(Resource.Id.nameLabel);
            EmailLabel = FindViewById<TextView>(Resource.Id.emailLabel);
            BadgeImage = FindViewById<ImageView>(Resource.Id.badgeImage);
            AccessoryImage = FindViewById<ImageView>(Resource.Id.accessoryImage);
            BadgeImage.SetImageResource(ResourceManager.GetDrawableByName("NotificationBadge.png"));
            AccessoryImage.SetImageResource(ResourceManager.GetDrawableByName("DisclosureArrow.png"));
            Click += OnClick;
            LongClick += OnLongClick;
        }

        public void SetEntry(UserProfileEntry entry)
        {
            Entry = entry;
            UpdateValues(entry.Value);
            Entry.ValueChanged += Entry_ValueChanged;
        }

        /// <summary>
        /// Null data is allowed: both labels get null text and the badge is hidden. The badge shows
        /// only when data is present and ShowBadge is true.
        /// </summary>
        void UpdateValues(UserProfileEntry.Data data)
        {
            NameLabel.Text = data?.Name;
            EmailLabel.Text = data?.Email;
            BadgeImage.Visibility = data != null && data.ShowBadge ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The redraw is posted to the main thread, so the handler works from any thread, and any
        /// exception in it is ignored.
        /// </summary>
        void Entry_ValueChanged(object sender, UserProfileEntry.Data data)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    UpdateValues(data);
                }
                catch
                {
                    // continue
                }
            });
        }

        /// <summary>
        /// Returning false leaves the editor action unconsumed, so Android's default handling still
        /// runs.
        /// </summary>
        public bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e)
        {
            return false;
        }

        void OnClick(object sender, EventArgs eventArgs)
        {
            Entry.Clicked?.Invoke();
        }

        void OnLongClick(object sender, EventArgs eventArgs)
        {
            Entry.LongPressed?.Invoke();
        }

        /// <summary>
        /// Only the value subscription is removed; the click handlers stay attached to this view.
        /// </summary>
        public void DisposeFormEntryView()
        {
            Entry.ValueChanged -= Entry_ValueChanged;
        }
    }
}
