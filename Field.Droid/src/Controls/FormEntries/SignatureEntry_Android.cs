/*
 * Shows a signature field: a title, an optional signer name, a required marker, and either an "add
 * signature" prompt or the stored signature image loaded from a file path. SetEntry binds the
 * entry, draws its current value, subscribes to value changes and wires clicks. A tap anywhere
 * calls OnClicked, while the add prompt and the image call OnSignatureImageClicked only when the
 * entry can navigate. DisposeFormEntryView removes the handlers and releases the image drawable.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Common.Controls.Form;
using Common.Droid.Utilities;
using Field.Controls.Form;
using Xamarin.Forms.Platform.Android;

namespace Field.Droid.Controls.FormEntries
{
    class SignatureEntry_Android : LinearLayout, IFormViewEntry
    {
        SignatureEntry Entry;
        TextView TitleLabel;
        TextView NameLabel;
        TextView AddSignatureLabel;
        ImageView SignatureImage;
        ImageView AsteriskImage;
        ImageView DisclosureArrow;
        LinearLayout AddSignatureLayout;
        LinearLayout HeaderLinearLayout;
        ImageView AddSignatureImage;

        public SignatureEntry_Android(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Init();
        }

        public SignatureEntry_Android(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public SignatureEntry_Android(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public SignatureEntry_Android(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        public SignatureEntry_Android(Context context) : base(context)
        {
            Init();
        }

        public SignatureEntry_Android(Context context, SignatureEntry entry) : base(context)
        {
            Init();
            SetEntry(entry);
        }

        void Init()
        {
            Inflate(Context, Resource.Layout.form_entry_signature, this);
            TitleLabel = FindViewById<TextView>(Resource.Id.titleLabel);
            NameLabel = FindViewById<TextView>(Resource.Id.nameLabel);
            AddSignatureLabel = FindViewById<TextView>(Resource.Id.addSignatureLabel);
            SignatureImage = FindViewById<ImageView>(Resource.Id.signatureImage);
            AsteriskImage = FindViewById<ImageView>(Resource.Id.asteriskImage);
            AddSignatureLayout = FindViewById<LinearLayout>(Resource.Id.addSignatureLayout);
            HeaderLinearLayout = FindViewById<LinearLayout>(Resource.Id.headerLinearLayout);
            DisclosureArrow = FindViewById<ImageView>(Resource.Id.disclosureArrowImageView);
            AddSignatureImage = FindViewById<ImageView>(Resource.Id.addSignatureImage);
        }

        /// <summary>
        /// Expects Init to have run, which every constructor does first.
        /// </summary>
        public void SetEntry(SignatureEntry entry)
        {
            Entry = entry;
            UpdateValues(entry.Value);
            Entry.ValueChanged += Entry_ValueChanged;
            Click += OnClick;

            if (Entry.CanNavigate)
            {
                AddSignatureLayout.Click += AddSignatureOnClick;
                SignatureImage.Click += AddSignatureOnClick;
            }

            // Read-only entries hide the add icon and are drawn faded at 60% opacity.
            if (Entry.IsReadOnly)
            {
                AddSignatureImage.Visibility = ViewStates.Gone;
                Alpha = 0.6f;
            }
        }

        /// <summary>
        /// Any exception thrown while redrawing is ignored, so a failed update leaves the previous
        /// display in place.
        /// </summary>
        void Entry_ValueChanged(object sender, SignatureData e)
        {
            try
            {
                UpdateValues(e);
            }
            catch
            {
                // continue
            }
        }

        /// <summary>
        /// Visibility is driven by the entry's flags, while the name and image path come from the
        /// passed data. The prompt and the image are exclusive: HasSignature shows exactly one of
        /// them.
        /// </summary>
        void UpdateValues(SignatureData data)
        {
            TitleLabel.Text = Entry.Label;
            NameLabel.Text = data.Name;
            AddSignatureLabel.Text = Entry.ButtonText;
            AddSignatureLayout.Visibility = !Entry.HasSignature ? ViewStates.Visible : ViewStates.Gone;
            SignatureImage.Visibility = Entry.HasSignature ? ViewStates.Visible : ViewStates.Gone;
            // Invisible rather than Gone keeps the marker's space, so the header layout does not
            // shift between required and optional entries.
            AsteriskImage.Visibility = Entry.IsRequired ? ViewStates.Visible : ViewStates.Invisible;
            NameLabel.Visibility = string.IsNullOrWhiteSpace(data.Name) ? ViewStates.Gone : ViewStates.Visible;
            // A newly captured signature is loaded from its temporary edited image path; otherwise
            // the remote file is used. When the path is blank, the image view keeps whatever it
            // already shows.
            string filePath = Entry.HasNewSignature ? data.Data.EditedImagePathTemp : data.RemoteFile;

            if (!string.IsNullOrWhiteSpace(filePath))
            {
                // The bitmap is loaded at the height of the form photo dimension resource.
                int height = (int)Resources.GetDimension(Resource.Dimension.form_photo_entry_height);
                ImageViewUtilities.SetImageBitmapFromDataCache(SignatureImage, filePath, height);
            }
            DisclosureArrow.Visibility = Entry.CanNavigate ? ViewStates.Visible : ViewStates.Gone;
        }

        void OnClick(object sender, EventArgs eventArgs)
        {
            Entry.OnClicked();
        }

        void AddSignatureOnClick(object sender, EventArgs eventArgs)
        {
            Entry.OnSignatureImageClicked();
        }

        /// <summary>
        /// Removing a handler that was never added has no effect in C#, so detaching the click
        /// handlers works even when CanNavigate was false.
        /// </summary>
        public void DisposeFormEntryView()
        {
            Entry.ValueChanged -= Entry_ValueChanged;
            Click -= OnClick;
            AddSignatureLayout.Click -= AddSignatureOnClick;
            SignatureImage.Click -= AddSignatureOnClick;
            DisposeImages();
        }

        /// <summary>
        /// The drawable is captured before clearing the image so it can still be disposed
        /// afterwards. Any exception during cleanup is ignored.
        /// </summary>
        void DisposeImages()
        {
            try
            {
                var signatureDrawable = SignatureImage.Drawable;
                SignatureImage.SetImageBitmap(null);
                signatureDrawable?.Dispose();
                SignatureImage?.Dispose();
            }
            catch { }
        }
    }
}
