/*
 * Gives the CardView behind a BottomSheet frame an elevation of 50 when the sheet has HasShadow
 * set, and 0 otherwise. The elevation is applied only when a new element is attached.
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
    public class BottomSheetFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
        public BottomSheetFrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (Control is CardView cardView)
                {
                    // A frame that is not a BottomSheet also gets 0.
                    ViewCompat.SetElevation(cardView, Element is BottomSheet card && card.HasShadow ? 50 : 0);
                }
            }
        }
    }
}
