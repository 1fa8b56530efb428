/*
 * Tracks how far the on-screen keyboard has pushed up the visible window and passes that as
 * KeyboardOffsetProperty to an ActivityChatPage. On each layout it reads the window's visible
 * display frame. It compares the frame's bottom either with a saved bottom (API 23 and later) or
 * with the display height. It stores the result in dp, then forces the page to lay out again
 * before the base layout runs.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Field.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Field.Droid.CustomRenderers
{
    public class ChatPageRenderer : PageRenderer
    {
        /// <summary>
        /// Bottom of the visible frame on the first layout at the current width, taken as the
        /// bottom with no keyboard shown.
        /// </summary>
        private int? InitialBottom;

        /// <summary>
        /// Width of the root view when InitialBottom was taken; a different width means the saved
        /// bottom is out of date.
        /// </summary>
        private int InitialWidth;

        public ChatPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var activity = (Android.App.Activity)Context;
            double newKeyboardOffset = 0;
            var rootView = activity.Window.DecorView;
            var screenHeight = rootView.Height;
            var visibleFrame = new Rect();
            rootView.GetWindowVisibleDisplayFrame(visibleFrame);

            if ((int)Build.VERSION.SdkInt >= 23)
            {
                // Captured on the first layout and again when the width changes (e.g. rotation), so
                // later layouts compare against the first seen bottom, not the current one.
                if (!InitialBottom.HasValue || InitialWidth != rootView.Width)
                {
                    InitialBottom = visibleFrame.Bottom;
                    InitialWidth = rootView.Width;
                }

                // A bottom above the saved one is taken to mean the keyboard is showing.
                if (visibleFrame.Bottom < InitialBottom.Value)
                {
                    var value = activity.Theme.ObtainStyledAttributes(new[] { Android.Resource.Attribute.ActionBarSize });
                    var actionBarHeight = (int)value.GetDimension(0, 0);
                    value.Recycle();

                    // The offset is the height left between the status bar plus action bar and the
                    // visible bottom, converted from pixels to dp. For example, bottom 1200 px,
                    // top inset 60 px and action bar 140 px give 1000 px, which is 400 dp at
                    // density 2.5.
                    newKeyboardOffset = Context.FromPixels(visibleFrame.Bottom - (RootWindowInsets.SystemWindowInsetTop + actionBarHeight));
                }
                else
                {
                    newKeyboardOffset = 0;
                }
            }
            else
            {
                var size = new Android.Graphics.Point();
                activity.WindowManager.DefaultDisplay.GetSize(size);
                // Below API 23, a visible bottom short of the display height counts as the
                // keyboard; the offset is the covered height in dp, for example 1920 - 1100 = 820
                // px. Otherwise the offset stays 0.
                if (visibleFrame.Bottom < size.Y)
                {
                    newKeyboardOffset = Context.FromPixels(screenHeight - visibleFrame.Bottom);
                }
            }

            CurrentElement.SetValue(ActivityChatPage.KeyboardOffsetProperty, newKeyboardOffset);

            // Forcing layout before base.OnLayout lets the page measure itself again with the new
            // offset in this same pass.
            CurrentElement.ForceLayout();
            base.OnLayout(changed, l, t, r, b);
        }

        private ActivityChatPage CurrentElement
        {
            get { return (ActivityChatPage)Element; }
        }
    }
}
