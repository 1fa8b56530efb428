/*
 * Displays a signature form entry as a table cell. The constructor subscribes to the entry's
 * ValueChanged event and routes cell taps to the entry, then fills the labels, visibility and
 * opacity from the entry's settings. UpdateValues chooses the image source and switches between
 * the signature image and the add button, and after a value change it asks the entry to refresh
 * the layout.
 */
using Common;
using Common.Controls;
using Common.Controls.Form;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls.Form
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureCell : ExtendedViewCell
    {

        SignatureEntry Entry;

        public SignatureCell(SignatureEntry entry)
        {
            InitializeComponent();

            Entry = entry;
            Entry.ValueChanged += Entry_ValueChanged;
            // A cell tap goes to Entry.OnClicked, which either navigates or falls back to the
            // signature-image handler.
            this.Tapped += (o, e) => { Entry.OnClicked(); };

            // The initial fill skips RefreshLayout; only later value changes request it.
            UpdateValues(Entry.Value);
            TitleLabel.Text = Entry.Label;
            ButtonText.Text = Entry.ButtonText;
            DisclosureContentView.IsVisible = Entry.CanNavigate;
            RequiredImage.IsVisible = Entry.IsRequired;
            ContainerGrid.Opacity = Entry.IsReadOnly ? 0.6f : 1f;
            AddButtonImage.IsVisible = !Entry.IsReadOnly;
        }


        private void Entry_ValueChanged(object sender, SignatureData e)
        {
            UpdateValues(e, true);
        }

        void UpdateValues(SignatureData data, bool refreshNeeded = false)
        {
            NameLabel.Text = data.Name;

            // A freshly edited signature's temporary image path takes priority over the remote
            // file; a blank path leaves the previous SourceUrl unchanged.
            var path = Entry.HasNewSignature ? data.Data?.EditedImagePathTemp : data.RemoteFile;
            if (!string.IsNullOrWhiteSpace(path))
            {
                SignatureImage.SourceUrl = path;
            }


            var hasSignature = Entry.HasSignature;

            // Exactly one of the image and the button stack is visible at a time.
            SignatureImage.IsVisible = hasSignature;
            ButtonStack.IsVisible = !hasSignature;

            if (refreshNeeded)
            {
                Entry.RefreshLayout();
            }
        }

        private void SignatureImage_OnTapped(object sender, EventArgs e)
        {
            Entry.OnSignatureImageClicked();
        }

    }
}
