/*
 * Runs a draggable measuring handle drawn over a tile map view and turns touch gestures on a
 * gesture view into GizmoAction callbacks for its owner. A single touch that lands inside the
 * handle's hit box starts a drag. Each pan then shifts Position through canvas space and reports
 * Move, and lifting the finger reports Add. Other touch counts, releases without a drag, and
 * pinches while visible report None. ActiveTouchMovement is the state shared between the Down, Up
 * and Panning handlers.
 */
using Calbedex.Shared.Geometry2D;

using Common.DependencyServices;
using Common.Resources;

using MR.Gestures;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace Field.Controls
{
    internal class Measure2DGizmo
    {
        /// <summary>
        /// Actions passed to the owner's callback: StartMove when a drag begins on the handle, Move
        /// on each pan during it, Add when it ends, None to reset.
        /// </summary>
        public enum GizmoAction
        {
            Add,
            None,
            Move,
            StartMove
        }

        private readonly DrawingTileMapView tileView;

        private readonly System.Action<Measure2DGizmo, GizmoAction> handler;

        /// <summary>
        /// Read only by the pinch handler here, which reports None only while this is set.
        /// </summary>
        public bool IsVisible;

        public bool ActiveTouchMovement { get; private set; }

        public Double2 Position { get; set; }

        /// <summary>
        /// The handle sits straight above Position by twice the icon's map-space height, so a
        /// finger dragging it does not cover the measured point.
        /// </summary>
        public Double2 HandlePosition => Position + GetHandleOffset();

        public Measure2DGizmo(DrawingTileMapView tileView, IRenderer renderer, MR.Gestures.ContentView view, System.Action<Measure2DGizmo, GizmoAction> moved)
        {
            handler = moved;

            this.tileView = tileView;

            view.Down += (o, e) =>
            {
                // A second finger arriving mid-drag is ignored, so the drag keeps going instead of
                // being reset.
                if(ActiveTouchMovement && e.NumberOfTouches > 1)
                    return;

                ActiveTouchMovement = false;

                if(e.NumberOfTouches == 1)
                {
                    if(Intersect(e.Center))
                    {
                        ActiveTouchMovement = true;
                        handler.Invoke(this, GizmoAction.StartMove);
                    }
                }
                else // reset
                {
                    handler.Invoke(this, GizmoAction.None);
                    return;
                }
            };

            view.Up += (o, e) =>
            {
                // Add is only reported when a single-touch release ends a drag that started on the
                // handle; every other release reports None.
                if(ActiveTouchMovement && e.NumberOfTouches == 1)
                {
                    ActiveTouchMovement = false;
                    handler.Invoke(this, GizmoAction.Add);
                }
                else
                {
                    handler.Invoke(this, GizmoAction.None);
                    return;
                }
            };

            view.Panning += (o, e) =>
            {
                if(ActiveTouchMovement)
                {
                    Move(new Double2(e.DeltaDistance.X, e.DeltaDistance.Y));
                    handler.Invoke(this, GizmoAction.Move);
                }
            };

            view.Pinching += (o, e) =>
            {
                if(IsVisible)
                    handler.Invoke(this, GizmoAction.None);
            };
        }

        private Double2 GetHandleOffset()
        {
            var spotSize = tileView.SpotSizeInMapSpace(ResourceManager.Type.MoveCheckpointIcon);

            // For example, an icon height of 0.5 map units puts the handle at Position + (0,
            // -1.0).
            return new Double2(0.0, -2.0 * spotSize.Y);
        }

        private void Move(Double2 offset)
        {
            // The pan delta is scaled to canvas pixels and applied in canvas space, then converted
            // back, so the point follows the finger at any zoom.
            offset *= tileView.TileRenderPixelScale();

            Position = tileView.CanvasToMapSpace(tileView.MapToCanvasSpace(Position) + offset);
        }

        private bool Intersect(Xamarin.Forms.Point p)
        {
            // The hit box is sized from the Checkpoint spot, while the handle offset uses the
            // MoveCheckpointIcon spot.
            var spotSize = tileView.SpotSizeInMapSpace(ResourceManager.Type.Checkpoint);

            var pos = HandlePosition;

            var minPos = pos - spotSize * 0.5;
            var maxPos = pos + spotSize * 0.5;

            var point = tileView.PixelToMapSpace(p);

            // Comparisons are strict, so a touch exactly on the box edge does not start a drag.
            return
                point.X > minPos.X && point.X < maxPos.X &&
                point.Y > minPos.Y && point.Y < maxPos.Y;
        }
    }
}
