/*
 * Lets the user draw freehand strokes over a photo and saves them as a PNG. Pan gestures build a
 * Stroke point by point in currentStroke and add it to Photo.PhotoShapes when the pan completes,
 * while a tap adds a fixed zigzag stroke at once. OnSaveSignatureCropped collects every Stroke in
 * PhotoShapes and has Render paint them into an RGBA buffer. EncodePng, WriteChunk, WriteInt and
 * Crc32 then turn that buffer into PNG bytes, which are written to the photo's temporary paths.
 * Drawing and saving do nothing while Photo is null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Common.Models;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A canvas over a photo that the user draws strokes on. Each stroke is added to the photo's
    /// PhotoShapes. A drag draws a stroke along the finger; a tap draws a short scribble where
    /// no position is known. OnSaveSignatureCropped writes the drawing as PNG to the photo's
    /// temporary image and thumbnail paths and raises PhotosSaved.
    /// </summary>
    public class EditableImage : ContentView
    {
        /// <summary>
        /// Every drawing and save action returns early while this is null; finished strokes are
        /// appended to its PhotoShapes collection.
        /// </summary>
        public static readonly BindableProperty PhotoProperty =
            BindableProperty.Create(nameof(Photo), typeof(PhotoFile), typeof(EditableImage), null);

        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(EditableImage), Color.Black);

        /// <summary>
        /// Stroke thickness in view units; Render stamps a square of side 2·round(width/2)+1 per
        /// sample, so the default 3 gives a 5×5 square.
        /// </summary>
        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(EditableImage), 3f);

        /// <summary>
        /// Only Signature mode crops the saved image to the strokes; every other mode saves the
        /// whole view area.
        /// </summary>
        public static readonly BindableProperty CurrentEditingModeProperty =
            BindableProperty.Create(nameof(CurrentEditingMode), typeof(EditingMode), typeof(EditableImage), EditingMode.FreeDraw);

        public event EventHandler PhotosSaved;

        public PhotoFile Photo
        {
            get => (PhotoFile)GetValue(PhotoProperty);
            set => SetValue(PhotoProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public EditingMode CurrentEditingMode
        {
            get => (EditingMode)GetValue(CurrentEditingModeProperty);
            set => SetValue(CurrentEditingModeProperty, value);
        }

        /// <summary>
        /// The stroke being dragged; set when a pan starts and cleared on completion or cancel, so
        /// Running updates that have no Started before them are dropped by the null check.
        /// </summary>
        Stroke currentStroke;

        public EditableImage()
        {
            var canvas = new BoxView { Color = Color.Transparent };
            Content = canvas;

            // A pan draws a stroke and a tap adds the scribble; both handlers ignore input while
            // the view is disabled.
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += Pan_PanUpdated;
            GestureRecognizers.Add(pan);
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(AddScribble) });
        }

        /// <summary>
        /// Saves the drawing, cut to the drawn area plus a margin, and raises PhotosSaved.
        /// </summary>
        public void OnSaveSignatureCropped()
        {
            var photo = Photo;
            if (photo == null)
                return;

            // A null PhotoShapes is treated as empty, and only Stroke items are drawn; other
            // shapes in the collection are skipped.
            var strokes = (photo.PhotoShapes ?? new System.Collections.ObjectModel.ObservableCollection<object>()).OfType<Stroke>().ToList();
            var png = Render(strokes, CurrentEditingMode == EditingMode.Signature);

            var folder = DocumentFile.DocumentFileTempDirectoryPath;
            // Each path is built from the photo's Guid only when it is empty, so paths already on
            // the photo are reused and their files overwritten.
            if (string.IsNullOrEmpty(photo.EditedImagePathTemp))
                photo.EditedImagePathTemp = Path.Combine(folder, photo.Guid + "_edit.png");
            if (string.IsNullOrEmpty(photo.ThumbnailImagePathTemp))
                photo.ThumbnailImagePathTemp = Path.Combine(folder, photo.Guid + "_thumb_edit.png");
            if (string.IsNullOrEmpty(photo.EditedImagePath))
                photo.EditedImagePath = Path.Combine(folder, photo.Guid + ".png");
            if (string.IsNullOrEmpty(photo.ThumbnailPath))
                photo.ThumbnailPath = Path.Combine(folder, photo.Guid + "_thumb.png");

            // Only the two temporary paths receive the bytes, and the thumbnail gets the same
            // full-size PNG as the edited image.
            File.WriteAllBytes(photo.EditedImagePathTemp, png);
            File.WriteAllBytes(photo.ThumbnailImagePathTemp, png);
            photo.IsEdited = true;
            photo.IsChanged = true;

            PhotosSaved?.Invoke(this, EventArgs.Empty);
        }

        void Pan_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (Photo == null || !IsEnabled)
                return;

            // Pan events give only the offset from where the gesture began, so each stroke starts
            // at the view's centre and follows TotalX/TotalY from there; negative sizes before
            // layout clamp to 0.
            var origin = new Point(Math.Max(Width, 0) / 2, Math.Max(Height, 0) / 2);
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    currentStroke = new Stroke(StrokeColor, StrokeWidth);
                    currentStroke.Points.Add(origin);
                    break;
                case GestureStatus.Running:
                    currentStroke?.Points.Add(new Point(origin.X + e.TotalX, origin.Y + e.TotalY));
                    break;
                case GestureStatus.Completed:
                    // A stroke needs at least two points, since Render draws only the segments
                    // between consecutive points.
                    if (currentStroke != null && currentStroke.Points.Count > 1)
                        Photo.PhotoShapes.Add(currentStroke);
                    currentStroke = null;
                    break;
                case GestureStatus.Canceled:
                    currentStroke = null;
                    break;
            }
        }

        void AddScribble()
        {
            if (Photo == null || !IsEnabled)
                return;

            // Before layout Width and Height are not positive, so a 300×150 area is assumed,
            // matching Render's default canvas.
            var width = Width > 0 ? Width : 300;
            var height = Height > 0 ? Height : 150;
            var stroke = new Stroke(StrokeColor, StrokeWidth);
            // Nine points step x from 0.2 to 0.8 of the width while y alternates between 0.6 and
            // 0.4 of the height; at 300×150 that is x = 60, 82.5, … 240 and y = 90, 60, 90, …
            for (int i = 0; i <= 8; i++)
                stroke.Points.Add(new Point(width * (0.2 + 0.075 * i), height * (i % 2 == 0 ? 0.6 : 0.4)));
            Photo.PhotoShapes.Add(stroke);
        }

        /// <summary>
        /// The strokes as a PNG with transparent background; cropped to the strokes when asked.
        /// </summary>
        byte[] Render(List<Stroke> strokes, bool crop)
        {
            // Builds a w×h RGBA buffer that starts all zero, so fully transparent, and paints each
            // stroke into it before encoding.
            var points = strokes.SelectMany(s => s.Points).ToList();
            // Without cropping, the canvas is the view area from (0,0), falling back to 300×150
            // before layout, and points outside it are clipped.
            double left = 0, top = 0, right = Width > 0 ? Width : 300, bottom = Height > 0 ? Height : 150;
            if (crop && points.Any())
            {
                // Cropping takes the bounding box of all points widened by 10 plus the widest
                // stroke; points spanning X 20–120 and Y 30–60 with width 3 give margin 13, so
                // left 7, top 17 and a 126×56 image.
                var margin = 10 + strokes.Max(s => s.Width);
                left = points.Min(p => p.X) - margin;
                top = points.Min(p => p.Y) - margin;
                right = points.Max(p => p.X) + margin;
                bottom = points.Max(p => p.Y) + margin;
            }

            // The image is at least 1×1, so an empty or zero-sized box still yields a valid image.
            int w = Math.Max(1, (int)Math.Ceiling(right - left));
            int h = Math.Max(1, (int)Math.Ceiling(bottom - top));
            var pixels = new byte[w * h * 4];

            foreach (var stroke in strokes)
            {
                var radius = Math.Max(0, (int)Math.Round(stroke.Width / 2));
                // Channels are scaled from 0–1 to bytes; a negative alpha, as Color.Default has,
                // becomes 0.
                var color = new[] { (byte)(stroke.Color.R * 255), (byte)(stroke.Color.G * 255), (byte)(stroke.Color.B * 255), (byte)(Math.Max(stroke.Color.A, 0) * 255) };
                for (int i = 1; i < stroke.Points.Count; i++)
                {
                    var a = stroke.Points[i - 1];
                    var b = stroke.Points[i];
                    // Steps equal the longer axis distance rounded up, so consecutive samples lie
                    // at most one pixel apart and the line has no gaps; a zero-length segment
                    // still takes one step.
                    var steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y))));
                    for (int s = 0; s <= steps; s++)
                    {
                        // Subtracting left and top moves view coordinates into the cropped image.
                        var x = (int)Math.Round(a.X + (b.X - a.X) * s / steps - left);
                        var y = (int)Math.Round(a.Y + (b.Y - a.Y) * s / steps - top);
                        for (int dy = -radius; dy <= radius; dy++)
                            for (int dx = -radius; dx <= radius; dx++)
                            {
                                int px = x + dx, py = y + dy;
                                // Stamp pixels outside the buffer are skipped, which clips strokes
                                // at the edges.
                                if (px < 0 || py < 0 || px >= w || py >= h)
                                    continue;
                                // Pixels are overwritten, not blended, so later strokes cover
                                // earlier ones.
                                Array.Copy(color, 0, pixels, (py * w + px) * 4, 4);
                            }
                    }
                }
            }
            return EncodePng(w, h, pixels);
        }

        static byte[] EncodePng(int width, int height, byte[] rgba)
        {
            var raw = new MemoryStream();
            // Each scanline is prefixed with filter type 0, meaning the row's bytes are stored
            // unfiltered.
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                raw.Write(rgba, y * width * 4, width * 4);
            }

            var compressed = new MemoryStream();
            // leaveOpen keeps compressed usable after the zlib stream is disposed; disposing
            // flushes the final block and checksum before ToArray reads it.
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                raw.WriteTo(zlib);

            var png = new MemoryStream();
            // The fixed PNG file signature comes first, then IHDR, one IDAT holding all image
            // data, and IEND.
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            // Bit depth 8 and colour type 6 declare 8-bit RGBA; the remaining three bytes stay 0
            // for the standard compression, filter and no interlacing.
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            // A chunk is a big-endian length, the four ASCII type letters, the data, and a CRC
            // computed over the type and data but not the length.
            var buffer = new byte[12 + data.Length];
            WriteInt(buffer, 0, data.Length);
            for (int i = 0; i < 4; i++)
                buffer[4 + i] = (byte)type[i];
            Array.Copy(data, 0, buffer, 8, data.Length);
            WriteInt(buffer, 8 + data.Length, (int)Crc32(buffer, 4, 4 + data.Length));
            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes the value most significant byte first, the big-endian order PNG requires.
        /// </summary>
        static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        /// <summary>
        /// Bitwise CRC-32 with the reflected polynomial PNG uses: start from all ones, shift out
        /// each bit, and invert the result.
        /// </summary>
        static uint Crc32(byte[] data, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        /// <summary>
        /// One drawn line, as kept in the photo's PhotoShapes.
        /// </summary>
        class Stroke
        {
            /// <summary>
            /// Points in view coordinates in drawing order; Render connects each point to the next.
            /// </summary>
            public readonly List<Point> Points = new List<Point>();
            public readonly Color Color;
            public readonly float Width;

            public Stroke(Color color, float width)
            {
                Color = color;
                Width = width;
            }
        }
    }
}
