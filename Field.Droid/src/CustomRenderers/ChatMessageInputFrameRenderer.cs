/*
 * Gives the CardView behind a ChatMessageInputFrame an elevation of 50 when HasShadow is set, and
 * 0 otherwise. The elevation is applied only when a new element is attached.
 */
using AndroidX.CardView.Widget;
using AndroidX.Core.View;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using Frame = Xamarin.Forms.Frame;
using Field.Controls;

namespace Field.Droid.CustomRenderers
{
    public class ChatMessageInputFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
        public ChatMessageInputFrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (Control is CardView cardView)
                {
                    // A frame of any other type also gets 0.
                    ViewCompat.SetElevation(cardView, Element is ChatMessageInputFrame card && card.HasShadow ? 50 : 0);
                }
            }
        }

    }
}
