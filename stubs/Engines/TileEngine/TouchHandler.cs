// Stand-in for the tile engine's touch handling (not rebuilt here): a one-finger pan on the map view
// moves the map, unless the app has turned it off.
using System;
using Calbedex.Shared.Geometry2D;
using MR.Gestures;

namespace TileEngine
{
    public class TouchHandler
    {
        readonly TileRender render;
        readonly Func<double> pixelScale;
        readonly Action moved;

        /// <summary>
        /// While set, gestures leave the map where it is.
        /// </summary>
        public bool Disabled { get; set; }

        /// <param name="pixelScale">Canvas pixels per view unit.</param>
        /// <param name="moved">Called after the map moved.</param>
        public TouchHandler(TileRender render, ContentView view, Func<double> pixelScale, Action moved)
        {
            this.render = render;
            this.pixelScale = pixelScale;
            this.moved = moved;
            view.Panning += View_Panning;
        }

        void View_Panning(object sender, PanEventArgs e)
        {
            if (Disabled || e.NumberOfTouches > 1)
                return;
            double scale = pixelScale();
            var center = render.MapToCanvasSpace(render.Center);
            render.Center = render.CanvasToMapSpace(new Double2(center.X - e.DeltaDistance.X * scale, center.Y - e.DeltaDistance.Y * scale));
            moved();
        }
    }
}
