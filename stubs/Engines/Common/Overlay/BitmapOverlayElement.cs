// Stand-in for the map engine's bitmap overlay (draws icons and generated meshes with the renderer;
// not rebuilt here): keeps the bitmaps placed on the map by ID; in a frame it runs the generated
// bitmaps' mesh generators, as drawing them would.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.DependencyServices;
using Common.Resources;
using Calbedex.Shared.Geometry2D;
using TileEngine.TileProvider;

namespace Common.Overlay
{
    public class BitmapOverlayElement : OverlayElementBase
    {
        readonly List<OverlayBitmap> bitmaps = new List<OverlayBitmap>();

        public IRenderer Renderer { get; }

        public IReadOnlyList<OverlayBitmap> Bitmaps
        {
            get
            {
                lock (bitmaps)
                {
                    return bitmaps.ToList();
                }
            }
        }

        public BitmapOverlayElement(TileProviderBase provider, IRenderer renderer) : base(provider)
        {
            Renderer = renderer;
        }

        /// <param name="size">Size in pixels.</param>
        public void AddBitmap(Double2 position, Texture texture, Double2 size, int id)
        {
            Add(new OverlayBitmap { ID = id, Position = position, Texture = texture, Size = size });
        }

        /// <param name="generator">Makes the meshes from the clip-space position and size.</param>
        /// <param name="size">Size in pixels.</param>
        public void AddBitmap(Double2 position, Action<Float2, Float2, List<Colored2DMeshBase>> generator, Double2 size, int id)
        {
            Add(new OverlayBitmap { ID = id, Position = position, Generator = generator, Size = size });
        }

        /// <summary>
        /// Removes every bitmap with the ID.
        /// </summary>
        public void RemoveBitmap(int id)
        {
            lock (bitmaps)
            {
                bitmaps.RemoveAll(b => b.ID == id);
            }
        }

        void Add(OverlayBitmap bitmap)
        {
            lock (bitmaps)
            {
                bitmaps.Add(bitmap);
            }
        }

        /// <summary>
        /// A frame: each generated bitmap makes its meshes at its place in the view.
        /// </summary>
        /// <param name="toClipSpace">Map position to clip space (-1..1) of the view.</param>
        /// <param name="viewSize">View size in pixels.</param>
        public void Render(Func<Double2, Float2> toClipSpace, Double2 viewSize)
        {
            foreach (var bitmap in Bitmaps.Where(b => b.Generator != null))
            {
                var clipSize = new Float2((float)(bitmap.Size.X / Math.Max(viewSize.X, 1)), (float)(bitmap.Size.Y / Math.Max(viewSize.Y, 1)));
                var meshes = new List<Colored2DMeshBase>();
                bitmap.Generator(toClipSpace(bitmap.Position), clipSize, meshes);
                bitmap.Meshes = meshes;
            }
        }
    }
}
