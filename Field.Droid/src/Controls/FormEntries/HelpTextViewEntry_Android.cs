/*
 * Shows an entry's help text in a TextView and turns the link ranges found in the text into green,
 * tappable spans that open their URI. The text is rebuilt from scratch when the view is created
 * and again on each ValueChanged event, which also swaps in a fresh set of spans.
 * DisposeFormEntryView detaches the value handler.
 */
using System;

using Android.Content;
using Xamarin.Forms.Platform.Android;
using Android.Text;
using Field.Utilities;
using Android.Text.Style;
using Common.Controls.Form;
using Common.Utilities;
using Field.Controls.Form;
using Android.Widget;
using Android.Views;

namespace Field.Droid.Controls.FormEntries
{
    public sealed class HelpTextViewEntry_Android : LinearLayout, IFormViewEntry
    {
        HelpTextViewEntry Entry;

        readonly TextView textView;

        public HelpTextViewEntry_Android(Context context, HelpTextViewEntry entry) : base(context)
        {
            Entry = entry;
            View.Inflate(Context, Resource.Layout.form_entry_helptext, this);
            textView = FindViewById<TextView>(Resource.Id.helpTextView);
            UpdateValue(entry.Value);
            entry.ValueChanged += Entry_ValueChanged;
        }

        void Entry_ValueChanged(object sender, string e)
        {
            UpdateValue(e);
        }

        /// <summary>
        /// Builds a new SpannableString each time, so spans from an earlier value never carry over.
        /// </summary>
        void UpdateValue(string value)
        {
            var links = ChecklistUtilities.GetChecklistHelpTextLinks(value);

            SpannableString spannable = new SpannableString(value);
            foreach (var helpTextLink in links)
            {
                // The foreach variable is fresh on each pass, so each span's lambda opens its own
                // link's Uri.
                var clickableSpan = new HelpTextClickableSpan() { Click = () => 
                {
                    Xamarin.Forms.Device.OpenUri(helpTextLink.Uri);
                } };
                // Android treats the span end as exclusive, so each span covers FirstIndexInString
                // up to but not including LastIndexInString. ExclusiveExclusive keeps text
                // inserted at either edge outside the span.
                spannable.SetSpan(clickableSpan, helpTextLink.FirstIndexInString, helpTextLink.LastIndexInString, SpanTypes.ExclusiveExclusive);
                spannable.SetSpan(new ForegroundColorSpan(CalbedexUtil.CalbedexGreenColor.ToAndroid()), helpTextLink.FirstIndexInString, helpTextLink.LastIndexInString, SpanTypes.ExclusiveExclusive);
            }

            textView.TextFormatted = spannable;
            // LinkMovementMethod is what routes touches on the TextView to its ClickableSpans;
            // without it the links would not respond.
            textView.MovementMethod = new Android.Text.Method.LinkMovementMethod();
        }

        public void DisposeFormEntryView()
        {
            Entry.ValueChanged -= Entry_ValueChanged;
        }
    }

    /// <summary>
    /// ClickableSpan that runs a supplied Action; when Click is null, a tap does nothing.
    /// </summary>
    class HelpTextClickableSpan : ClickableSpan
    {
        public Action Click;

        public override void OnClick(Android.Views.View widget)
        {
            Click?.Invoke();
        }
    }
}
