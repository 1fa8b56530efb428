/*
 * Backs the signature cell with a form entry over SignatureData. It works out whether a signature
 * exists, either as a new local edit or as a remote file, and picks the button caption from the
 * read-only state. Taps are routed to the Clicked or SignatureClicked callbacks set by the owner.
 * SignatureData holds the signer name, the local photo and the remote file reference, and can
 * compare values.
 */
using Common.Controls;
using Common.Controls.Form;
using Common.Models;
using Common.Utilities;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Common.ViewModels;

namespace Field.Controls.Form
{
    public class SignatureEntry : FormEntry<SignatureData>
    {
        public Action<SignatureEntry> Clicked;
        public Action<SignatureEntry> SignatureClicked;
        public string ButtonText => IsReadOnly ? L.T("No signature") : L.T("Add signature");

        /// <summary>
        /// Needs a non-null Value; a signature counts as new only when the photo's edited temporary
        /// path is non-blank.
        /// </summary>
        public bool HasNewSignature => !string.IsNullOrWhiteSpace(Value.Data?.EditedImagePathTemp);    
        public bool HasSignature => HasNewSignature || !string.IsNullOrWhiteSpace(Value.RemoteFile);
        public bool CanNavigate { get; set; } = true;

        public SignatureEntry (BindableViewModel bindingContext, string propertyName, string visiblePropertyName = "") 
            : base(bindingContext, propertyName, visiblePropertyName)
        {
        }
        public SignatureEntry() { }

        public override Cell GetCell()
        {
            var cell = new SignatureCell(this);
            SetAccessoryType(cell);
            return cell;
        }

        public void OnSignatureImageClicked()
        {
            // With the entry read-only and no signature there is nothing to show, so no callback
            // is raised.
            if (IsReadOnly && !HasSignature)
                return;

            SignatureClicked?.Invoke(this);
        }

        public void OnClicked()
        {
            // When CanNavigate is false, a cell tap acts like a tap on the signature image.
            if (CanNavigate)
            {
                Clicked?.Invoke(this);
            }
            else
            {
                OnSignatureImageClicked();
            }
        }


        
    }

    public class SignatureData
    {
        public string Name { get; set; }
        public PhotoFile Data { get; set; }
        public string RemoteFile { get; set; }

        public bool HasSameValues (SignatureData other)
        {
            // A null other always compares as different.
            if (other is null)
                return false;

            return Name == other.Name && Data?.FileBytes == other.Data?.FileBytes && RemoteFile == other.RemoteFile;
        }
    }
}
