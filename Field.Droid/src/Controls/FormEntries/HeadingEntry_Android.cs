 /*
  * Renders a form heading row on Android: a vertical layout is inflated, its container, title,
  * info and status views are looked up, and then a bound HeadingEntry decides colors, icons,
  * margins and text size. The title text follows the entry's Value through its ValueChanged event.
  * Taps on the container, the title or the info icon all go to one handler that may call the
  * entry's ButtonClick. Only the constructor that takes a HeadingEntry binds an entry, and
  * DisposeFormEntryView detaches every handler added while binding.
  */
 using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Common.Controls.Form;
using Common.Droid.CustomControls;
using Common.Droid.Utilities;
using Common.Utilities;
using Field.Controls.Form;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Field.Droid.Controls.FormEntries
{
    public class HeadingEntry_Android : LinearLayout, IFormViewEntry
    {
        HeadingEntry Entry;
        TextView TitleLabel;
        ImageView InfoImage;
        LinearLayout HeadingContainer;
        ImageView StatusImage;

        protected HeadingEntry_Android(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        public HeadingEntry_Android(Context context) : base(context)
        {
            Init();
        }

        public HeadingEntry_Android(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public HeadingEntry_Android(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public HeadingEntry_Android(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        public HeadingEntry_Android(Context context, HeadingEntry headingEntry) : base(context)
        {
            Init();
            SetEntry(headingEntry);
        }

        /// <summary>
        /// Inflates the layout into this view and caches its child views; it must run before
        /// SetEntry, which reads every one of these fields.
        /// </summary>
        void Init()
        {
            Orientation = Orientation.Vertical;
            Inflate(Context, Resource.Layout.form_entry_heading, this);
            HeadingContainer = FindViewById<LinearLayout>(Resource.Id.headingContainer);
            TitleLabel = FindViewById<TextView>(Resource.Id.tvTitle);
            InfoImage = FindViewById<ImageView>(Resource.Id.ivInfo);
            StatusImage = FindViewById<ImageView>(Resource.Id.ivStatus);
            InfoImage.Clickable = true;
            TitleLabel.Clickable = true;
            HeadingContainer.Clickable = true;
        }

        /// <summary>
        /// Binds the entry: it hooks up clicks, applies the styling that depends on the entry's
        /// flags, shows the current value and then subscribes to later value changes.
        /// </summary>
        void SetEntry(HeadingEntry headingEntry)
        {
            Entry = headingEntry;
            HeadingContainer.Click += OnClick;
            TitleLabel.Click += OnClick;
            InfoImage.Click += OnClick;
            // A hold point return description gets the warning background; every other heading
            // gets light gray.
            this.SetBackgroundColor(Entry.IsHoldPointReturnDescription ? CalbedexUtil.WarningColor.ToAndroid() : CalbedexUtil.LightGray.ToAndroid());

            // The status image is only shown when StatusIcon names a drawable, and it is only
            // tinted when a tint other than Color.Default is set.
            if (!string.IsNullOrWhiteSpace(Entry.StatusIcon))
            {
                StatusImage.SetImageResource(ResourceManager.GetDrawableByName(Entry.StatusIcon));
                StatusImage.Visibility = ViewStates.Visible;
                if (Entry.StatusIconTintColor != Color.Default)
                    ImageViewUtilities.SetTintColor(StatusImage.Drawable, Entry.StatusIconTintColor);
            }

            // A dynamic instance header shows a trash icon in the info slot; any other heading
            // shows the info icon.
            InfoImage.SetImageResource(Entry.IsDynamicInstanceHeader ? Resource.Drawable.Trash : Resource.Drawable.Info);

            InfoImage.Visibility = Entry.IsInfoButtonVisible ? ViewStates.Visible : ViewStates.Gone;
            UpdateLabel();

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // Top margin in dp: 25 by default, 20 for a dynamic instance header, and 5 for a
            // subheading or hold point description. The dynamic check comes first, so a header
            // that is also a subheading still gets 20. The bottom margin is always 7.5 dp.
            var top = 25;
            if (headingEntry.IsDynamicInstanceHeader)
                top = 20;
            else if (headingEntry.IsSubHeading || headingEntry.IsHoldPointReturnDescription)
                top = 5;

            layoutParams.SetMargins(0, Utils.PixelsFromDp(top), 0, (int)Utils.PixelsFromDp(7.5f));
            // Subheadings and hold point descriptions use the Small named size; all other headings
            // use Body.
            TitleLabel.TextSize = (float)Device.GetNamedSize(headingEntry.IsSubHeading || headingEntry.IsHoldPointReturnDescription ? NamedSize.Small : NamedSize.Body, typeof(Label));

            if (headingEntry.IsSubHeading)
            {
                // Only subheadings get this fixed hex text color.
                TitleLabel.SetTextColor(Color.FromHex("#9a9a9a").ToAndroid());
            }

            HeadingContainer.LayoutParameters = layoutParams;

            // Subscribed after the first UpdateLabel, so the label shows the value at bind time
            // and then follows each later change.
            Entry.ValueChanged += Entry_ValueChanged;
        }

        void Entry_ValueChanged(object sender, string e)
        {
            UpdateLabel();
        }

        /// <summary>
        /// Copies Value into the title and hides it (Gone, so it takes no space) when the value is
        /// null, empty or whitespace.
        /// </summary>
        void UpdateLabel()
        {
            TitleLabel.Text = Entry.Value;
            TitleLabel.Visibility = !string.IsNullOrWhiteSpace(Entry.Value) ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Shared by the container, title and info icon. It only forwards to ButtonClick when
        /// ShowInfoButton or IsDynamicInstanceHeader is set.
        /// </summary>
        void OnClick(object sender, EventArgs e)
        {
            if (Entry.ShowInfoButton || Entry.IsDynamicInstanceHeader)
                Entry.ButtonClick();
        }

        /// <summary>
        /// Mirrors the subscriptions made in SetEntry.
        /// </summary>
        public void DisposeFormEntryView()
        {
            HeadingContainer.Click -= OnClick;
            TitleLabel.Click -= OnClick;
            InfoImage.Click -= OnClick;
            Entry.ValueChanged -= Entry_ValueChanged;
        }
    }
}
