/*
 * Keeps the native views of a tree cell in step with its FieldTreeNode. Property changes on the
 * node are sent to the main thread and handled by one setter for each property. Each setter reads
 * the current node value and updates one view: the detail text, the accessory's visibility, the
 * title colour, or the right button's text and visibility. The setters all rely on node and the
 * view fields having been set before they run.
 */
using Android.Widget;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Common.Controls.Tree;
using System.ComponentModel;
using System;
using Android.Util;
using Xamarin.Forms;
using Android.Text;
using Android.Graphics;
using Android.Text.Style;
using Android.Views;
using Common.Droid.Utilities;
using Field.Models;

namespace Field.Droid.CustomRenderers
{
    public class FieldTreeViewCellRenderer : ViewCellRenderer
    {
        private const int IndentLength = 12;

        private FieldTreeNode node;

        private TextView detailTextView;
        private TextView titleTextView;
        private ImageView accessoryView;
        private LinearLayout rightButtonContainer;
        private TextView rightButton;

        /// <summary>
        /// Changes raised on any thread are queued onto the main thread, because Android views must
        /// only be touched there. Property names that are not listed are ignored.
        /// </summary>
        private void FieldTreeNode_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(FieldTreeNode.Detail):
                    Device.BeginInvokeOnMainThread(SetDetailViewText);
                    break;
                case nameof(FieldTreeNode.IsSelected):
                    Device.BeginInvokeOnMainThread(SetAccessoryViewVisibility);
                    break;
                case nameof(TreeNode.IsEnabled):
                    Device.BeginInvokeOnMainThread(SetEnabled);
                    break;
                case nameof(FieldTreeNode.RightButtonText):
                    Device.BeginInvokeOnMainThread(SetRightButtonVisibility);
                    break;

                default:
                    return;
            }
        }

        private void SetAccessoryViewVisibility()
        {
            // Gone, not Invisible, so an unselected row gives up the accessory's space.
            accessoryView.Visibility = node.IsSelected ? ViewStates.Visible : ViewStates.Gone;
        }

        private void SetTitleViewText()
        {
            // A null title becomes empty text, so the span loop below works on an empty string.
            var newText = new SpannableString(node.Title ?? string.Empty);
            var spanRanges = node.GetSearchTextSpanRanges();

            foreach (var spanRange in spanRanges)
            {
                // Each range pairs a start index (Key) with an end index (Value).
                // ExclusiveExclusive keeps the colour from spreading to text typed at either edge.
                // For example, the range (0, 4) on "Pump room" colours "Pump".
                newText.SetSpan(new ForegroundColorSpan(node.SearchTextSpanColor.ToAndroid()), spanRange.Key, spanRange.Value, SpanTypes.ExclusiveExclusive);
            }

            titleTextView.SetText(newText, TextView.BufferType.Spannable);
        }

        private void SetDetailViewText()
        {
            detailTextView?.SetText(node.Detail, TextView.BufferType.Normal);
        }

        private void SetEnabled()
        {
            // Disabled rows are shown only by the light grey title; nothing else on the row
            // changes here.
            titleTextView?.SetTextColor(node.IsEnabled ? Android.Graphics.Color.Black : Android.Graphics.Color.LightGray);
        }

        private void SetRightButtonVisibility()
        {
            rightButton.SetText(node.RightButtonText, TextView.BufferType.Normal);
            // A null or blank button text hides the whole container, so an empty button takes up
            // no space.
            rightButtonContainer.Visibility = string.IsNullOrWhiteSpace(node.RightButtonText) ? ViewStates.Gone : ViewStates.Visible;
        }

        private void RightIconView_Click(object sender, EventArgs e)
        {
            // A click with no node bound is ignored.
            node?.OnClicked(null);
        }
    }
}
