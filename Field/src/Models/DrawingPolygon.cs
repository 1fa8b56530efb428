/*
 * Wraps a PolygonOverlayElement for a room or zone drawn over tiles and keeps its visibility and
 * colors in step with three settings: visibility mode, selection flag and base color. Each setter
 * stores its value and then calls the subclass's UpdateColors, which rewrites the overlay's
 * Visible flag and its ARGB fill and stroke colors. A room polygon is built from triangulated XML
 * coordinates mapped from room space to site space and then onto the drawing. A zone polygon is
 * built from world coordinates, or from map coordinates when world ones are missing, and gets an
 * outline stroke.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using BIMProxy;
using Common.Models;
using Common.Overlay;
using Common.Utilities;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;
using Field.Service;
using TileEngine.TileProvider;

namespace Field.Models
{
	public abstract class DrawingPolygon
	{
		public enum Visibility
		{
			VisibleWhenSelected,
			AlwaysVisible,
			Hidden
		}

		public PolygonOverlayElement Polygon { get; protected set; }
		private Visibility _Visible = Visibility.VisibleWhenSelected;
		public Visibility Visible {
			get => _Visible;
			set { _Visible = value; UpdateColors(); }
		}

		private bool _Selected = false;
		public bool Selected {
			get => _Selected;
			set { _Selected = value; UpdateColors(); }
		}
		/// <summary>
		/// UpdateColors ORs an alpha byte into the top eight bits, so alpha bits already present in
		/// Color are merged, not replaced.
		/// </summary>
		private uint _Color = CalbedexUtil.CalbedexGreenUint;
		public uint Color {
			get => _Color;
			set { _Color = value; UpdateColors(); }
		}

		protected abstract void UpdateColors();
	}

	public class RoomDrawingPolygon : DrawingPolygon
	{
		public ViewRoom Room { get; set; }
		public string ExternalID => Room.ExternalID;

		public RoomDrawingPolygon(ViewRoom room, TileProviderBase provider, Mapping2D3D drawing2Site, Mapping2D3D room2Site)
		{
			Room = room;
			Polygon = GetPolygon(room, provider, drawing2Site, room2Site);
		}

		protected override void UpdateColors()
		{
			switch (Visible) {
			case Visibility.AlwaysVisible:
				// Alpha is 0x77 when selected and 0x44 otherwise; for example, a base RGB ORed
				// with 0x44000000 gives a faint translucent fill.
				uint alpha = (uint)(Selected ? 0b01110111 << 24 : 0b01000100 << 24);
				((OverlayElementBase)Polygon).Visible = true;
				Polygon.Color = Color | alpha;
				break;
			case Visibility.VisibleWhenSelected:
				// In this mode the polygon is shown only while selected, at alpha 0x44; the 0x22
				// alpha is applied while it is hidden.
				uint alpha2 = (uint)(Selected ? 0b01000100 << 24 : 0b00100010 << 24);
				((OverlayElementBase)Polygon).Visible = Selected;
				Polygon.Color = Color | alpha2;
				break;
			case Visibility.Hidden:
				((OverlayElementBase)Polygon).Visible = false;
				break;
			}
		}

		private PolygonOverlayElement GetPolygon(ViewRoom room, TileProviderBase provider, Mapping2D3D drawing2Site, Mapping2D3D room2Site)
		{
			// We use split here, because XElement.Descendants doesn't seem to work with android
			XElement triangles = XElement.Parse(room.Triangles);
			// Coordinates are space-separated x y pairs parsed with the invariant culture, so a
			// decimal point parses on any device locale; indices are integers that point into
			// those pairs.
			List<double> coordsAsString = (triangles.Attribute("coords").Value.Split(' ')).Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToList();
			List<int>	indicesAsString = (triangles.Attribute("indices").Value.Split(' ')).Select(int.Parse).ToList();

			List<Double2> corner2DList = new List<Double2>();
			for (int i = 0; i < coordsAsString.Count; i += 2) {
				Double2 localPoint = new Double2(coordsAsString[i], coordsAsString[i + 1]);
				// Each local point is mapped into site 3D by the room mapping and then onto the
				// drawing plane by the drawing mapping.
				Double2 globalPoint = drawing2Site.To2D(room2Site.To3D(localPoint));
				corner2DList.Add(globalPoint);
			}

			List<Double2> triangleList = new List<Double2>();
			// Indices expand into a flat vertex list with one entry per index, so corners shared
			// by triangles are repeated.
			for (int i = 0; i < indicesAsString.Count; ++i) {
				Double2 triCoord = corner2DList[indicesAsString[i]];
				triangleList.Add(triCoord);
			}

			return new PolygonOverlayElement(provider, triangleList) {
				ScaleWithZoom = true
			};
		}
	}

	public class ZoneDrawingPolygon : DrawingPolygon
	{
		public APP_Zone Zone { get; set; }
		public string ZoneName => Zone?.Name;
		/// <summary>
		/// A missing zone gives layer 0.
		/// </summary>
		public int LayerID => Zone?.LayerID ?? 0;

		private bool _SelectedInFilter;
		public bool SelectedInFilter {
			get => _SelectedInFilter;
			set { _SelectedInFilter = value; UpdateColors(); }
		}

		public ZoneDrawingPolygon(APP_Zone zone, TileProviderBase provider, Mapping2D3D drawing2Site)
		{
			Polygon = GetPolygon(zone, provider, drawing2Site);
			Zone = zone;
			Color = (uint)zone.Color;
		}

		protected override void UpdateColors()
		{
			// GetPolygon returns null for degenerate or failed zones, and the constructor's Color
			// assignment still reaches this method.
			if (Polygon == null) { return; }
			switch (Visible) {
			case Visibility.VisibleWhenSelected:
				((OverlayElementBase)Polygon).Visible = Selected || SelectedInFilter;
				Polygon.Color = (SelectedInFilter) ? (Color | (0x44 << 24)) : (uint?)null;
				Polygon.StrokeColor = (!SelectedInFilter) ? (Color | 0xFF000000) : (uint?)null;
				break;
			case Visibility.AlwaysVisible:
				uint alpha = (uint)(Selected ? 0b01110111 << 24 : 0b01000100 << 24);
				((OverlayElementBase)Polygon).Visible = true;
				Polygon.Color = Color | alpha;
				Polygon.StrokeColor = null;
				break;
			case Visibility.Hidden:
				((OverlayElementBase)Polygon).Visible = false;
				break;
			}
		}

		private PolygonOverlayElement GetPolygon(APP_Zone zone, TileProviderBase provider, Mapping2D3D drawing2Site)
		{
			List<Double2> corner2DList = new List<Double2>();
			if (zone.WorldCoordinates?.Any() == true) {
				// WorldCoordinates is a flat x,y,z list read three values at a time;
				// MapCoordinates is a flat x,y list that is already in drawing space.
				for (int i = 0; i < zone.WorldCoordinates.Count; i += 3) {
					Double3 wc = new Double3(zone.WorldCoordinates[i], zone.WorldCoordinates[i + 1], zone.WorldCoordinates[i + 2]);
					Double2 mc = drawing2Site.To2D(wc);
					corner2DList.Add(mc);
				}
			} else if (zone.MapCoordinates?.Any() == true) { // WorldCoords preferable, but sometimes not avaliable
				for (int i = 0; i < zone.MapCoordinates.Count; i += 2) {
					corner2DList.Add(new Double2(zone.MapCoordinates[i], zone.MapCoordinates[i + 1]));
				}
			}

			if (corner2DList.Count < 3) { return null; } // Polygon with less than 3 vertices is either two coincident lines or missing one/two vertices
			List<Double2> strokeList = new List<Double2>();
			// Builds stroke segments as point pairs; corners A,B,C give A-B and B-C, and then the
			// closing pair.
			for (int i = 0; i <= corner2DList.Count - 2; ++i) {
				Double2 p1 = corner2DList[i];
				Double2 p2 = corner2DList[i + 1];
				strokeList.Add(p1);
				strokeList.Add(p2);
			}
			// Closes the outline with a segment between the last corner and the first.
			strokeList.Add(corner2DList.First());
			strokeList.Add(corner2DList.Last());

			// A construction failure is reported and returns null, the same result as too few
			// corners.
			try {
				return new PolygonOverlayElement(provider, corner2DList, true, strokeList) {
					Color = null,
					StrokeColor = (uint?)zone.Color | 0xFF000000,
					ScaleWithZoom = true,
					StrokeWidth = 2.5f
				};
			} catch (Exception ex) {
				CalbedexUtil.ReportError(ex, "GetPolygon");
			}
			return null;
		}
	}
}
