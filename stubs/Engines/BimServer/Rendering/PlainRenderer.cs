// Stand-in for the engine's OpenGL renderer (not rebuilt here): draws nothing; a redraw request runs
// the view's frame callback on the main thread, and the back buffer is a plain grey 8x8 picture.
using System;
using Common.DependencyServices;
using Common.Resources;
using Xamarin.Forms;

namespace BimServer.Rendering
{
    public class PlainRenderer : IRenderer
    {
        /// <summary>
        /// A valid baseline JPEG, 8x8 mid grey.
        /// </summary>
        const string BackbufferJpeg = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQH/wAALCAAIAAgBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AP//Z";

        readonly Action frame;
        bool framePending;

        /// <param name="frame">What the view draws in a frame.</param>
        public PlainRenderer(Action frame)
        {
            this.frame = frame;
        }

        public int FrameCount { get; private set; }

        public Texture BackbufferToTexture()
        {
            return new Texture("Backbuffer", 8, 8);
        }

        public byte[] BackbufferToJpeg()
        {
            return Convert.FromBase64String(BackbufferJpeg);
        }

        /// <summary>
        /// Requests made before the frame runs are drawn in one frame.
        /// </summary>
        public void RequestRefresh()
        {
            lock (this)
            {
                if (framePending)
                    return;
                framePending = true;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (this)
                {
                    framePending = false;
                }
                FrameCount++;
                frame?.Invoke();
            });
        }
    }
}
