/*
 * Renders a VideoPlayer as a VideoView centred inside a RelativeLayout. OnElementChanged builds
 * the native views once and loads the first source. A later change to SourceProperty calls
 * SetSource again. SetSource plays a non-blank URI at once, and the Prepared handler makes
 * playback loop. Dispose removes the Prepared handler before the base renderer is disposed.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Views;
using Android.Widget;
using Field.Controls;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace Field.Droid.CustomRenderers
{
    class VideoPlayerRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<VideoPlayer, RelativeLayout>
    {
        VideoView videoView;
        bool isPrepared;

        protected override void OnElementChanged(ElementChangedEventArgs<VideoPlayer> args)
        {
            base.OnElementChanged(args);

            if (args.NewElement != null)
            {
                // The native layout is built only once; a later element change reuses the existing
                // VideoView.
                if (Control == null)
                {
                    videoView = new VideoView(Context);
                    var relativeLayout = new RelativeLayout(Context);
                    relativeLayout.AddView(videoView);

                    // The video fills its parent and is centred in it, so the video's own aspect
                    // ratio decides the empty space on each side.
                    RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.MatchParent);
                    layoutParams.AddRule(LayoutRules.CenterInParent);
                    videoView.LayoutParameters = layoutParams;
                    videoView.Prepared += OnVideoViewPrepared;
                    SetNativeControl(relativeLayout);

                    SetSource();
                }
            }
        }

        void SetSource()
        {
            // Cleared because a new source must be prepared again; OnVideoViewPrepared sets it
            // back to true.
            isPrepared = false;

            bool hasSetSource = false;

            // Only UriVideoSource is handled. Any other source type, or a blank URI, leaves the
            // view as it was and starts nothing.
            if (Element.Source is UriVideoSource uriVideoSource)
            {
                string uri = uriVideoSource.Uri;

                if (!string.IsNullOrWhiteSpace(uri))
                {
                    videoView.SetVideoURI(Android.Net.Uri.Parse(uri));
                    hasSetSource = true;
                }
            }

            if (hasSetSource)
            {
                videoView.Start();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Other property changes are ignored here and are not passed to the base renderer.
            if (args.PropertyName == VideoPlayer.SourceProperty.PropertyName)
            {
                SetSource();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (Control != null && videoView != null)
            {
                // Removing the handler stops the VideoView from calling back into a renderer that
                // is being disposed.
                videoView.Prepared -= OnVideoViewPrepared;
            }
            
            base.Dispose(disposing);
        }

        void OnVideoViewPrepared(object sender, EventArgs args)
        {
            isPrepared = true;
            MediaPlayer mediaPlayer = sender as MediaPlayer;

            if (mediaPlayer != null)
            {
                // Looping is set on the player that raised Prepared, so each newly prepared source
                // repeats.
                mediaPlayer.Looping = true;
            }
        }
    }
}
