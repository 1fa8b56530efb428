using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using BIMProxy;
using Calbedex.Shared.Geometry3D;

namespace Field.Models
{
    /// <summary>
    /// The terrain of an infrastructure level, used to put points picked on the drawing onto the
    /// ground. HeightMapProperties.xml describes it:
    /// &lt;HeightMap File="HeightMap.raw" Columns="256" Rows="256" MinX="0" MinZ="0" SizeX="100" SizeZ="100" MinHeight="0" MaxHeight="40" /&gt;;
    /// the file holds Columns x Rows little-endian 16-bit samples, row by row from MinZ, each
    /// scaled from 0..65535 to MinHeight..MaxHeight.
    /// </summary>
    public class InfrastructureHeightMap
    {
        /// <summary>
        /// Thrown when a position is asked for before the height data is on the device.
        /// </summary>
        public class HeightMapNullException : Exception
        {
            public HeightMapNullException(string message) : base(message) { }
        }

        public string FileName { get; }
        public int Columns { get; }
        public int Rows { get; }
        public double MinX { get; }
        public double MinZ { get; }
        public double SizeX { get; }
        public double SizeZ { get; }
        public double MinHeight { get; }
        public double MaxHeight { get; }

        private string _LocalPath;
        /// <summary>
        /// The height data file on the device; null until it has been found or downloaded.
        /// </summary>
        public string LocalPath
        {
            get => _LocalPath;
            set
            {
                _LocalPath = value;
                Samples = null;
            }
        }

        private ushort[] Samples;

        public InfrastructureHeightMap(XElement xml)
        {
            FileName = (string)xml.Attribute("File") ?? "HeightMap.raw";
            Columns = (int)xml.Attribute("Columns");
            Rows = (int)xml.Attribute("Rows");
            MinX = ReadDouble(xml, "MinX");
            MinZ = ReadDouble(xml, "MinZ");
            SizeX = ReadDouble(xml, "SizeX");
            SizeZ = ReadDouble(xml, "SizeZ");
            MinHeight = ReadDouble(xml, "MinHeight");
            MaxHeight = ReadDouble(xml, "MaxHeight");
        }

        /// <summary>
        /// For a height map already stored in folder: LocalPath is set only when its data file is
        /// there.
        /// </summary>
        public InfrastructureHeightMap(XElement xml, string folder) : this(xml)
        {
            var path = Path.Combine(folder, FileName);
            if (File.Exists(path))
                LocalPath = path;
        }

        public string GetHeightMapUrl(ViewLevel level)
        {
            return Common.Utilities.Utilities.HTTPSify(level.CachePath) + "/" + FileName;
        }

        /// <summary>
        /// The point with its height (Y) taken from the terrain under it; points beyond the edge
        /// take the height of the nearest edge.
        /// </summary>
        public Double3 GetPosition(Double3 position)
        {
            var samples = GetSamples();

            var u = Clamp((position.X - MinX) / SizeX, 0, 1) * (Columns - 1);
            var v = Clamp((position.Z - MinZ) / SizeZ, 0, 1) * (Rows - 1);
            int u0 = (int)Math.Floor(u), v0 = (int)Math.Floor(v);
            int u1 = Math.Min(u0 + 1, Columns - 1), v1 = Math.Min(v0 + 1, Rows - 1);
            double fu = u - u0, fv = v - v0;

            double h00 = samples[v0 * Columns + u0], h10 = samples[v0 * Columns + u1];
            double h01 = samples[v1 * Columns + u0], h11 = samples[v1 * Columns + u1];
            double sample = (h00 * (1 - fu) + h10 * fu) * (1 - fv) + (h01 * (1 - fu) + h11 * fu) * fv;

            position.Y = MinHeight + sample / ushort.MaxValue * (MaxHeight - MinHeight);
            return position;
        }

        private ushort[] GetSamples()
        {
            if (Samples != null)
                return Samples;

            if (string.IsNullOrEmpty(LocalPath) || !File.Exists(LocalPath))
                throw new HeightMapNullException("The height map data is not on the device: " + (LocalPath ?? FileName));
            if (Columns < 1 || Rows < 1 || SizeX <= 0 || SizeZ <= 0)
                throw new HeightMapNullException("The height map has no area");

            var bytes = File.ReadAllBytes(LocalPath);
            if (bytes.Length < Columns * Rows * 2)
                throw new HeightMapNullException("The height map data is shorter than " + Columns + " x " + Rows);

            var samples = new ushort[Columns * Rows];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = (ushort)(bytes[2 * i] | (bytes[2 * i + 1] << 8));

            return Samples = samples;
        }

        private static double ReadDouble(XElement xml, string name)
        {
            var value = (string)xml.Attribute(name);
            return string.IsNullOrEmpty(value) ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
        }

        private static double Clamp(double value, double min, double max) => Math.Max(min, Math.Min(max, value));
    }
}
