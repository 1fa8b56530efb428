/*
 * Wraps a SignaturePage in one of two hosts: a plain ContentPage for modal use, or a popup page.
 * Each host forwards the inner page's Saved result and Cancelled event to the caller's callbacks,
 * and either callback may be null.
 */
using System;
using Xamarin.Forms;
using Field.Utilities;
using Common.Utilities;
using Common.Controls;
using Common.Extensions;
using Rg.Plugins.Popup.Pages;

namespace Field.Views
{
    public class SignaturePageModal : ContentPage
    {
        public SignaturePageModal(string name, string existingSignatureImage, bool isReadOnly, Action<SignaturePage.SaveResult> saved, Action cancelled)
        {
            var page = new SignaturePage(name, existingSignatureImage, isReadOnly);
            page.Saved += (s, r) => saved?.Invoke(r);
            page.Cancelled += (s, a) => cancelled?.Invoke();
            Content = page;
        }
    }

    public class SignaturePagePopup : PopupPage
    {
        public SignaturePagePopup(string name, string existingSignatureImage, bool isReadOnly, Action<SignaturePage.SaveResult> saved, Action cancelled)
        {
            HasSystemPadding = true;
            // Tapping the dimmed background around the popup will not close it.
            CloseWhenBackgroundIsClicked = false;
            var page = new SignaturePage(name, existingSignatureImage, isReadOnly);
            page.Saved += (s, r) => saved?.Invoke(r);
            page.Cancelled += (s, a) => cancelled?.Invoke();
            Content = page;
        }
    }
}
