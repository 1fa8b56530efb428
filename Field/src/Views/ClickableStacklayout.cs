/*
 * Turns a tap registered through AddClickGesture into a plain Clicked event, raised with this
 * layout as sender and empty event arguments.
 */
using System;
using Common.Controls.Form;
using Common.Extensions;
using MR.Gestures;

namespace Field.Views
{
    public class ClickableStacklayout : StackLayout
    {
        public event EventHandler Clicked;
        public ClickableStacklayout()
        {
            this.AddClickGesture(OnClicked);
        }
        private void OnClicked(Xamarin.Forms.VisualElement obj)
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
