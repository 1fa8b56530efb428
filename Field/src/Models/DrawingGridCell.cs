using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Calbedex.Shared.Geometry2D;

namespace Field.Models
{
    /// <summary>
    /// Names the cell of a drawing's structural grid that a map position lies in, e.g. "B-C/2-3".
    /// The grid comes from the drawing's ".grd" file:
    /// &lt;Grid&gt;&lt;Axis Direction="X"&gt;&lt;Line Name="1" Position="0" /&gt;...&lt;/Axis&gt;&lt;Axis Direction="Y"&gt;...&lt;/Axis&gt;&lt;/Grid&gt;,
    /// where X lines cross the map's X axis at Position and Y lines cross its Y axis.
    /// </summary>
    public static class DrawingGridCell
    {
        public struct GridLine
        {
            public string Name;
            public double Position;
        }

        /// <summary>
        /// Both line lists are sorted by position.
        /// </summary>
        public struct Grid2
        {
            public GridLine[] XLines;
            public GridLine[] YLines;
        }

        /// <summary>
        /// Throws when the document has no grid lines on either axis or a line without a name or
        /// position.
        /// </summary>
        public static Grid2 GetGridFromXml(XmlDocument document)
        {
            var grid = new Grid2
            {
                XLines = ReadAxis(document, "X"),
                YLines = ReadAxis(document, "Y")
            };

            if (grid.XLines.Length == 0 && grid.YLines.Length == 0)
                throw new FormatException("The grid has no lines");

            return grid;
        }

        /// <summary>
        /// Null when the point lies outside the grid lines on an axis that has lines. An axis with a
        /// single line names the side of it, e.g. "&lt;A" or "&gt;A".
        /// </summary>
        public static string TryGetCellNameFromPoint(Grid2 grid, Double2 point)
        {
            var x = GetSpan(grid.XLines, point.X);
            var y = GetSpan(grid.YLines, point.Y);

            if (x == null && y == null)
                return null;
            if ((grid.XLines?.Length > 0 && x == null) || (grid.YLines?.Length > 0 && y == null))
                return null;

            return string.Join("/", new[] { y, x }.Where(s => s != null));
        }

        private static GridLine[] ReadAxis(XmlDocument document, string direction)
        {
            var lines = new List<GridLine>();
            var axes = document.SelectNodes($"/Grid/Axis[@Direction='{direction}']/Line");
            if (axes == null)
                return lines.ToArray();

            foreach (XmlElement line in axes)
            {
                var name = line.GetAttribute("Name");
                if (string.IsNullOrEmpty(name))
                    throw new FormatException("A grid line has no name");

                lines.Add(new GridLine
                {
                    Name = name,
                    Position = double.Parse(line.GetAttribute("Position"), CultureInfo.InvariantCulture)
                });
            }

            return lines.OrderBy(l => l.Position).ToArray();
        }

        private static string GetSpan(GridLine[] lines, double position)
        {
            if (lines == null || lines.Length == 0)
                return null;

            if (lines.Length == 1)
                return (position < lines[0].Position ? "<" : ">") + lines[0].Name;

            for (int i = 0; i < lines.Length - 1; i++)
            {
                if (position >= lines[i].Position && position <= lines[i + 1].Position)
                    return lines[i].Name + "-" + lines[i + 1].Name;
            }

            return null;
        }
    }
}
