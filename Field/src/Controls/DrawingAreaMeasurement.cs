/*
 * Turns a list of measured drawing points into an area readout on the tile map. Update normalizes
 * the points into an open vertex ring, removes the previous overlays and asks GetArea for a value.
 * GetArea rejects repeated vertices, crossing edges, or a drawing that has neither a scale nor a
 * site mapping. On success, a text sign at the vertex mean and a translucent polygon with its
 * outline are added to the view. The Vertices field is rebuilt on every Update, and all helper
 * methods read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.BitmapFont;
using Common.Models;
using Common.Overlay;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;
using Field.Caching;
using Field.Models;
using TileEngine.TileProvider;

namespace Field.Controls
{
    internal class DrawingAreaMeasurement
    {
        private List<Double2> Vertices;
        private readonly TileProviderBase Provider;
        private readonly TextRenderer TextRenderer;
        private readonly TileMapView TileMapView;
        private readonly double DrawingScaleSq;
        private readonly Mapping2D3D Mapping;

        private PolygonOverlayElement AreaPolygonOverlay;
        private TextSignOverlayElement TextSignOverlay;

        private bool HasDrawingScale => DrawingScaleSq > 0;

        public DrawingAreaMeasurement(TileProviderBase tileProvider, TextRenderer font, TileMapView tileMapView, BimSelection selection)
        {
            Provider = tileProvider;
            TextRenderer = font;
            TileMapView = tileMapView;
            if (selection.BimDrawing.Scale.HasValue)
            {
                // The linear scale is squared because areas grow with its square, so scale 0.5
                // gives 0.25. Without a scale the field stays 0, which turns HasDrawingScale off.
                DrawingScaleSq = selection.BimDrawing.Scale.Value * selection.BimDrawing.Scale.Value;
            }
            Mapping = selection.BimDrawing.Drawing2SiteMapping;
        }

        public void Update(List<Double2> measurePoints, Double2? targetPoint)
        {
            // The copy lets the target point be appended or the closing point dropped without
            // changing the caller's list. measurePoints must hold at least one point, since First
            // is read below.
            Vertices = measurePoints.ToList();

            if (targetPoint != null)
            {
                var startPoint = Vertices.First();
                // The live target point is added as a provisional vertex unless it equals the
                // start point, which means the ring is being closed.
                if (startPoint != targetPoint)
                    Vertices.Add(targetPoint.Value);
            }

            // A ring closed by repeating its first point, such as A,B,C,A, becomes A,B,C, so the
            // repeat check in IsValidPolygon does not reject it.
            if (Vertices.First() == Vertices.Last()) // if polygon is closed
                Vertices.RemoveAt(Vertices.Count - 1);

            // Old overlays are removed before the area check, so an invalid polygon leaves no
            // stale readout on the map.
            RemoveOverlays();

            var area = GetArea();
            if (area == null)
                return;

            UpdateSign(AreaToString(area.Value));
            UpdatePolygon();
            TileMapView.AddOverlayElement(AreaPolygonOverlay);
        }

        private void UpdatePolygon()
        {
            var gridLines = new List<Double2>();
            //for all vertices except the last one
            for (int i = 0; i <= Vertices.Count - 2; i++)
            {
                var vertex = Vertices[i];
                var nextVertex = Vertices[i + 1];
                // Each consecutive pair is stored as its own segment: for A,B,C this gives A-B and
                // B-C, and the pair added after the loop supplies the closing A-C.
                gridLines.Add(vertex);
                gridLines.Add(nextVertex);
            }
            gridLines.Add(Vertices.First());
            gridLines.Add(Vertices.Last());

            AreaPolygonOverlay = new PolygonOverlayElement(Provider, Vertices, true, gridLines)
            {
                Color = 0x328E8E93u,
                ScaleWithZoom = true
            };
        }

        private void UpdateSign(string text)
        {
            TextSignOverlay = new TextSignOverlayElement(Provider, TextRenderer) { TextColor = uint.MaxValue };
            TileMapView.AddOverlayElement(TextSignOverlay);
            TextSignOverlay.AddSign(text, GetPolygonMidpoint(), 0xFF139BEFu, true);
        }

        private double? GetArea()
        {
            // The scale takes precedence below. Without a scale, the site mapping is the only way
            // to get an area in site units.
            if (!IsValidPolygon() || PolygonIntersectsItself() || (!HasDrawingScale && (Mapping == null)))
                return null;

            var area = 0.0;
            // For example, a shoelace area of 100 drawing units at scale 0.5 gives 25. Without a
            // scale, the vertices are mapped into site coordinates first.
            if (HasDrawingScale)
                area = Math.Abs(Tools2D.Area2D(Vertices)) * DrawingScaleSq;
            else
                area = Math.Abs(Tools2D.Area2D(Vertices.Select(TransformVertex).ToList()));

            return area;
        }

        private bool IsValidPolygon()
        {
            // Every vertex is compared with all later ones, and any exact repeat fails. Lists of
            // zero or one vertex pass.
            for (var i = 0; i < Vertices.Count - 1; i++)
            {
                var firstVertex = Vertices[i];
                for (var j = i + 1; j < Vertices.Count; j++)
                {
                    var secondVertex = Vertices[j];
                    if (firstVertex == secondVertex)
                        return false;
                }
            }
            return true;
        }

        private bool PolygonIntersectsItself()
        {
            var edges = new List<ValueTuple<Double2, Double2>>();
            for (var i = 0; i < Vertices.Count; i++)
            {
                var vertex = Vertices[i];
                // The modulo wraps the last vertex back to the first, so the closing edge is
                // checked against the others too.
                var nextVertex = Vertices[(i + 1) % Vertices.Count];
                edges.Add((vertex, nextVertex));
            }

            //for all edges
            for (var i = 0; i < edges.Count - 1; i++)
            {
                var (edgeStart, edgeEnd) = edges[i];

                //Check if it intersects with any above edge (iterate from i +1)
                for (var j = i + 1; j < edges.Count; j++)
                {
                    var (possibleIntersectStart, possibleIntersectEnd) = edges[j];
                    var intersect = Tools2D.LineSegmentLineSegmentIntersection(edgeStart, edgeEnd, possibleIntersectStart,
                        possibleIntersectEnd);
                    if (intersect != null)
                        return true;
                }
            }
            return false;
        }

        private Double2 GetPolygonMidpoint()
        {
            // This is the plain mean of the vertices, not the area centroid: (0,0), (4,0) and
            // (4,2) give (8/3, 2/3).
            return Vertices.Aggregate(Double2.Zero, (current, vertex) => current + vertex) / Vertices.Count;
        }

        public void RemoveOverlays()
        {
            if (AreaPolygonOverlay != null)
                TileMapView.RemoveOverlayElement(AreaPolygonOverlay);

            if (TextSignOverlay != null)
                TileMapView.RemoveOverlayElement(TextSignOverlay);
        }

        private string AreaToString(double area)
        {
            // Metric is assumed when no site is loaded. 10.76391 converts square metres to square
            // feet, so 25 m² prints as 269.10 ft².
            var metric =  ProjectCache.Instance.Bim.Site?.IsMetric ?? true;
            return (metric ? area : area * 10.76391).ToString("F2") + (metric ? " m²" : " ft²");
        }

        private Double2 TransformVertex(Double2 vertex)
        {
            // Only X and Z of the mapped point are kept as the plane for the area calculation, and
            // Y is dropped.
            Double3 vertex3 = Mapping.To3D(vertex);
            return new Double2(vertex3.X, vertex3.Z);
        }
    }
}
