// Stand-in for one bitmap of the map engine's bitmap overlay (not rebuilt here): an icon or a
// generated mesh at a map position, with its pixel size and the ID it is replaced or removed by.
using System;
using System.Collections.Generic;
using Common.Resources;
using Calbedex.Shared.Geometry2D;

namespace Common.Overlay
{
    public class OverlayBitmap
    {
        public int ID { get; set; }
        public Double2 Position { get; set; }

        /// <summary>
        /// Size in pixels.
        /// </summary>
        public Double2 Size { get; set; }

        /// <summary>
        /// The icon, when the bitmap is a texture.
        /// </summary>
        public Texture Texture { get; set; }

        /// <summary>
        /// Makes the meshes, when the bitmap is generated: called with the clip-space position and
        /// size of the bitmap.
        /// </summary>
        public Action<Float2, Float2, List<Colored2DMeshBase>> Generator { get; set; }

        /// <summary>
        /// What the generator made in the last frame.
        /// </summary>
        public List<Colored2DMeshBase> Meshes { get; set; } = new List<Colored2DMeshBase>();
    }
}
