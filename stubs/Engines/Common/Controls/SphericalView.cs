// Stand-in for the 360° photo viewer (an OpenGL sphere textured with the photo; not rebuilt here): a
// plain view that says which photo it was given and how large it is.
using System.IO;
using BimServer.Rendering;
using Common.DependencyServices;
using Xamarin.Forms;

namespace Common.Controls
{
    public class SphericalView : ContentView
    {
        readonly Label label = new Label { Text = "360° photo: none", HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };

        public SphericalView()
        {
            Renderer = new PlainRenderer(null);
            Content = label;
        }

        public IRenderer Renderer { get; }

        /// <summary>
        /// Whether the view shows a live camera feed rather than a photo.
        /// </summary>
        public bool IsLivestream { get; set; }

        /// <summary>
        /// The photo, as a JPEG stream.
        /// </summary>
        public void SetTexture(Stream image)
        {
            long length;
            using (var copy = new MemoryStream())
            {
                image.CopyTo(copy);
                length = copy.Length;
            }
            PhotoSize = length;
            label.Text = $"360° photo: {(length + 1023) / 1024} KB";
        }

        /// <summary>
        /// Bytes of the photo shown; 0 for none.
        /// </summary>
        public long PhotoSize { get; private set; }

        /// <summary>
        /// Whether the renderer draws (the stand-in's label shows either way).
        /// </summary>
        public bool RendererVisible { get; private set; } = true;

        public void SetRendererVisibility(bool visible)
        {
            RendererVisible = visible;
        }
    }
}
