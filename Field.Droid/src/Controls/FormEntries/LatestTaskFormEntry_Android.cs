/*
 * Shows a tappable block of one-line text labels built from the entry's GetLatestTaskElements.
 * Init inflates the layout and wires the click before SetEntry fills the label container, and
 * SetEntry clears the container before adding one TextView per element. A tap on the whole view
 * calls the entry's Clicked action when one is set. Each label's named font size maps to a fixed
 * sp value.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Common.Controls.Form;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace Field.Droid.Controls.FormEntries
{
    public class LatestTaskFormEntry_Android : LinearLayout, IFormViewEntry
    {
        Field.Controls.Form.LatestTaskFormEntry Entry;
        LinearLayout LabelContainer;

        public LatestTaskFormEntry_Android(Context context, Field.Controls.Form.LatestTaskFormEntry entry) : base(context)
        {
            Init();
            SetEntry(entry);
        }

        void Init()
        {
            Orientation = Orientation.Vertical;
            Inflate(Context, Resource.Layout.form_entry_latesttask, this);
            LabelContainer = FindViewById<LinearLayout>(Resource.Id.labelContainer);
            // The click is wired before an entry is bound, so OnClick checks Entry for null.
            Click += OnClick;
        }

        void SetEntry(Field.Controls.Form.LatestTaskFormEntry entry)
        {
            Entry = entry;
            List<Field.Controls.Form.LatestTaskFormEntry.TextLabel> labels = entry.GetLatestTaskElements();
            // Clearing first means binding again replaces the labels instead of appending
            // duplicates.
            LabelContainer.RemoveAllViews();

            foreach (Field.Controls.Form.LatestTaskFormEntry.TextLabel label in labels)
            {
                LabelContainer.AddView(GetLabel(label));
            }
        }

        void OnClick(object sender, EventArgs eventArgs)
        {
            Entry?.Clicked?.Invoke();
        }

        /// <summary>
        /// Builds one label that fills the width, stays on a single line and cuts off overflow with
        /// an ellipsis at the end.
        /// </summary>
        TextView GetLabel(Field.Controls.Form.LatestTaskFormEntry.TextLabel tl)
        {
            TextView textView = new TextView(Context)
            {
                Text = tl.Text,
                Ellipsize = TextUtils.TruncateAt.End,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            };
            textView.SetTextSize(ComplexUnitType.Sp, GetSizeFromNamedSize(tl.FontSize));
            textView.SetSingleLine();
            textView.SetTextColor(tl.TextColor.ToAndroid());
            return textView;
        }

        /// <summary>
        /// Maps a named size to sp: Micro gives 13, Small 15, Default or Medium 18, and Large 20.
        /// Any other value falls through to 10; for example, Body returns 10.
        /// </summary>
        int GetSizeFromNamedSize(Xamarin.Forms.NamedSize size)
        {
            int mSize = 10;

            switch (size)
            {
                case Xamarin.Forms.NamedSize.Micro:
                    mSize = 13;
                    break;
                case Xamarin.Forms.NamedSize.Small:
                    mSize = 15;
                    break;
                case Xamarin.Forms.NamedSize.Default:
                case Xamarin.Forms.NamedSize.Medium:
                    mSize = 18;
                    break;
                case Xamarin.Forms.NamedSize.Large:
                    mSize = 20;
                    break;
            }
            return mSize;
        }

        public void DisposeFormEntryView()
        {
        }
    }
}
