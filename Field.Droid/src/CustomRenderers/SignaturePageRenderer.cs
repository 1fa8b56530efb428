/*
 * Keeps signature capture in landscape on phones. While the page's window is visible, a phone
 * activity is locked to landscape. When the window is gone, the activity goes back to following
 * the sensor.
 */
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Field.Droid.CustomRenderers
{
    class SignaturePageRenderer : PageRenderer
    {
        protected override void OnWindowVisibilityChanged(ViewStates visibility)
        {
            base.OnWindowVisibilityChanged(visibility);

            var activity = (Android.App.Activity)this.Context;
            if (visibility == ViewStates.Gone)
            {
                // This runs on any idiom, so tablets are also set back to sensor orientation.
                activity.RequestedOrientation = ScreenOrientation.Sensor;
            }
            else if (visibility == ViewStates.Visible && Device.Idiom == TargetIdiom.Phone)
            {
                activity.RequestedOrientation = ScreenOrientation.Landscape;
            }
        }
    }
}
