// Stand-in for the engine's renderer interface (a GPU renderer; not rebuilt here): what a view hands
// to the code that draws on it — the back buffer as a texture or JPEG, and a redraw request.
using Common.Resources;

namespace Common.DependencyServices
{
    public interface IRenderer
    {
        /// <summary>
        /// The last frame as a texture (the magnifier samples it).
        /// </summary>
        Texture BackbufferToTexture();

        /// <summary>
        /// The last frame as JPEG bytes (screenshots of the view).
        /// </summary>
        byte[] BackbufferToJpeg();

        /// <summary>
        /// Asks for a new frame.
        /// </summary>
        void RequestRefresh();
    }
}
