// Stand-in for the Syncfusion PDF library (not served here): reads a PDF file's objects and writes
// changes back as an incremental update (the original bytes, then the changed objects and a new
// cross-reference section). Objects are found by scanning for "n g obj" (a later definition wins)
// and inside Flate-compressed object streams; the cross-reference tables are used only to find the
// trailer. Encrypted files are not read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Syncfusion.Pdf.Parsing
{
    /// <summary>
    /// Construction decodes the bytes as Latin-1 text, scans every object into a number-keyed table
    /// and reads the trailer. Callers then navigate with Resolve, Dict and Array, edit the returned
    /// dictionaries in place and call MarkChanged. Save appends only the objects so marked.
    /// </summary>
    internal sealed class PdfFile
    {
        private static readonly Regex ObjectHeader = new Regex(@"(?<![0-9])(\d+)\s+(\d+)\s+obj\b", RegexOptions.Compiled);

        private readonly byte[] data;
        private readonly string text;
        private readonly Dictionary<int, (int Generation, object Value)> objects = new Dictionary<int, (int, object)>();
        private readonly HashSet<int> changed = new HashSet<int>();
        private long startXref = -1;
        private bool xrefIsStream;
        private int nextNumber;

        public PdfFile(byte[] data)
        {
            this.data = data;
            text = Encoding.Latin1.GetString(data);
            if (!text.StartsWith("%PDF-", StringComparison.Ordinal) && text.IndexOf("%PDF-", StringComparison.Ordinal) < 0)
                throw new FormatException("Not a PDF document.");
            ScanObjects();
            Trailer = ReadTrailer() ?? new Dictionary<string, object>();
            // New object numbers start past both the highest scanned object and the trailer's
            // Size, so an appended cross-reference stream takes an unused number.
            nextNumber = Math.Max(objects.Count == 0 ? 1 : objects.Keys.Max() + 1, (int)(Trailer.Get("Size") as double? ?? 0));
        }

        public Dictionary<string, object> Trailer { get; }

        public bool IsEncrypted => Trailer.ContainsKey("Encrypt");

        /// <summary>
        /// Without a Root reference, it falls back to a Catalog-typed object from the table, or to
        /// 0 when there is none.
        /// </summary>
        public int CatalogNumber => Trailer.Get("Root") is PdfRef root ? root.Number
            : objects.Where(o => Dict(o.Value.Value).IsType("Catalog")).Select(o => o.Key).LastOrDefault();

        public Dictionary<string, object> Catalog => Dict(new PdfRef(CatalogNumber, 0));

        public object Resolve(object value)
        {
            // References are followed at most 32 times, so a reference cycle ends instead of
            // looping; generation numbers are ignored, and a missing object resolves to null.
            for (int depth = 0; value is PdfRef r && depth < 32; depth++)
                value = objects.TryGetValue(r.Number, out var entry) ? entry.Value : null;
            return value;
        }

        public Dictionary<string, object> Dict(object value)
        {
            value = Resolve(value);
            return value as Dictionary<string, object> ?? (value as PdfStream)?.Dict;
        }

        public List<object> Array(object value) => Resolve(value) as List<object>;

        /// <summary>
        /// Marks the indirect object as changed in place, to be written by Save.
        /// </summary>
        public void MarkChanged(int number)
        {
            if (objects.ContainsKey(number))
                changed.Add(number);
        }

        /// <summary>
        /// Counts the leaves of the page tree, or, without one, the objects of type Page.
        /// </summary>
        public int CountPages()
        {
            var pages = Dict(Catalog.Get("Pages"));
            if (pages != null)
                return CountLeaves(pages, new HashSet<int>(), 0);
            return objects.Values.Count(o => Dict(o.Value).IsType("Page"));
        }

        private int CountLeaves(Dictionary<string, object> node, HashSet<int> seen, int depth)
        {
            var kids = Array(node.Get("Kids"));
            // A missing Kids array or a depth over 64 ends the descent; a Pages node without kids
            // counts 0, any other node 1.
            if (kids == null || depth > 64)
                return node.IsType("Pages") ? 0 : 1;
            int count = 0;
            foreach (var kid in kids)
            {
                // A kid reference already visited is skipped, so a looped or shared tree counts
                // each page once.
                if (kid is PdfRef r && !seen.Add(r.Number))
                    continue;
                var dict = Dict(kid);
                if (dict != null)
                    count += CountLeaves(dict, seen, depth + 1);
            }
            return count;
        }

        /// <summary>
        /// The file as read, followed by an update holding the changed objects, if any.
        /// </summary>
        public byte[] Save()
        {
            if (changed.Count == 0)
                return (byte[])data.Clone();
            var output = new MemoryStream();
            output.Write(data, 0, data.Length);
            if (data.Length > 0 && data[data.Length - 1] != '\n' && data[data.Length - 1] != '\r')
                Write(output, "\n");
            var offsets = new SortedDictionary<int, (long Offset, int Generation)>();
            foreach (var number in changed.OrderBy(n => n))
            {
                var entry = objects[number];
                offsets[number] = (output.Position, entry.Generation);
                Write(output, $"{number} {entry.Generation} obj\n");
                WriteObject(output, entry.Value);
                Write(output, "\nendobj\n");
            }
            var trailer = new Dictionary<string, object>();
            foreach (var key in new[] { "Root", "Info", "ID" })
                if (Trailer.ContainsKey(key))
                    trailer[key] = Trailer[key];
            if (startXref >= 0)
                trailer["Prev"] = (double)startXref;
            long xrefOffset = output.Position;
            if (xrefIsStream)
            {
                // The previous section is a cross-reference stream, so this one is one too.
                int xrefNumber = nextNumber;
                offsets[xrefNumber] = (xrefOffset, 0);
                var rows = new MemoryStream();
                foreach (var entry in offsets.Values)
                    rows.Write(new byte[] { 1, (byte)(entry.Offset >> 24), (byte)(entry.Offset >> 16), (byte)(entry.Offset >> 8), (byte)entry.Offset,
                        (byte)(entry.Generation >> 8), (byte)entry.Generation });
                trailer["Type"] = new PdfName("XRef");
                trailer["Size"] = (double)(xrefNumber + 1);
                trailer["W"] = new List<object> { 1.0, 4.0, 2.0 };
                // Index gives the first number and count of each run; changed objects 3, 4 and 7
                // plus stream 12 give [3 2 7 1 12 1].
                trailer["Index"] = Subsections(offsets.Keys).SelectMany(s => new object[] { (double)s.First, (double)s.Count }).ToList();
                Write(output, $"{xrefNumber} 0 obj\n");
                WriteObject(output, new PdfStream(trailer, rows.ToArray()));
                Write(output, "\nendobj\n");
            }
            else
            {
                Write(output, "xref\n");
                foreach (var (first, count) in Subsections(offsets.Keys))
                {
                    Write(output, $"{first} {count}\n");
                    for (int n = first; n < first + count; n++)
                        Write(output, $"{offsets[n].Offset:D10} {offsets[n].Generation:D5} n\r\n");
                }
                trailer["Size"] = (double)nextNumber;
                Write(output, "trailer\n");
                WriteObject(output, trailer);
                Write(output, "\n");
            }
            Write(output, $"startxref\n{xrefOffset}\n%%EOF\n");
            return output.ToArray();
        }

        private static IEnumerable<(int First, int Count)> Subsections(IEnumerable<int> numbers)
        {
            int first = -1, count = 0;
            foreach (var n in numbers)
            {
                if (count > 0 && n == first + count)
                {
                    count++;
                    continue;
                }
                if (count > 0)
                    yield return (first, count);
                first = n;
                count = 1;
            }
            if (count > 0)
                yield return (first, count);
        }

        private void ScanObjects()
        {
            int position = 0;
            while (true)
            {
                var match = ObjectHeader.Match(text, position);
                if (!match.Success)
                    break;
                try
                {
                    var reader = new Reader(data, match.Index);
                    var (number, generation, value) = reader.ReadIndirect();
                    objects[number] = (generation, value);
                    if (value is PdfStream stream && stream.Dict.IsType("ObjStm"))
                        ReadObjectStream(stream);
                    // Resuming after the parsed object skips its stream data, so "n g obj" text
                    // inside it is not scanned again.
                    position = Math.Max(reader.Position, match.Index + match.Length);
                }
                catch (Exception)
                {
                    // Not an object after all (say, the words inside a stream): go on after it.
                    position = match.Index + match.Length;
                }
            }
        }

        private void ReadObjectStream(PdfStream stream)
        {
            var content = stream.Decode();
            if (content == null)
                return;
            int count = (int)(stream.Dict.Get("N") as double? ?? 0);
            int first = (int)(stream.Dict.Get("First") as double? ?? 0);
            var header = new Reader(content, 0);
            var entries = new List<(int Number, int Offset)>();
            for (int i = 0; i < count; i++)
                entries.Add(((int)(double)header.ReadObject(), (int)(double)header.ReadObject()));
            foreach (var (number, offset) in entries)
                objects[number] = (0, new Reader(content, first + offset).ReadObject());
        }

        private Dictionary<string, object> ReadTrailer()
        {
            int at = text.LastIndexOf("startxref", StringComparison.Ordinal);
            // The number after startxref must lie inside the file; otherwise the trailer after the
            // last "trailer" keyword is used, and Prev is left out.
            if (at >= 0 && new Reader(data, at + 9).ReadObject() is double offset && offset >= 0 && offset < data.Length)
            {
                startXref = (long)offset;
                var reader = new Reader(data, (int)offset);
                reader.SkipWhite();
                if (text.AsSpan(reader.Position).StartsWith("xref", StringComparison.Ordinal))
                {
                    int trailer = text.IndexOf("trailer", reader.Position, StringComparison.Ordinal);
                    if (trailer >= 0)
                        return new Reader(data, trailer + 7).ReadObject() as Dictionary<string, object>;
                }
                else
                {
                    try
                    {
                        if (reader.ReadIndirect().Value is PdfStream xref && xref.Dict.IsType("XRef"))
                        {
                            xrefIsStream = true;
                            return xref.Dict;
                        }
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
            startXref = -1;
            int last = text.LastIndexOf("trailer", StringComparison.Ordinal);
            return last >= 0 ? new Reader(data, last + 7).ReadObject() as Dictionary<string, object> : null;
        }

        private static void Write(Stream output, string s)
        {
            var bytes = Encoding.Latin1.GetBytes(s);
            output.Write(bytes, 0, bytes.Length);
        }

        private static void WriteObject(Stream output, object value)
        {
            switch (value)
            {
                case null:
                case PdfNull _:
                    Write(output, "null");
                    break;
                case bool b:
                    Write(output, b ? "true" : "false");
                    break;
                case double d:
                    // Whole numbers below 1e15 print as integers (3.0 as 3); others print with up
                    // to ten decimals.
                    Write(output, d == Math.Floor(d) && Math.Abs(d) < 1e15
                        ? ((long)d).ToString(CultureInfo.InvariantCulture)
                        : d.ToString("0.##########", CultureInfo.InvariantCulture));
                    break;
                case PdfName name:
                    var sb = new StringBuilder("/");
                    foreach (var c in Encoding.UTF8.GetBytes(name.Value))
                        sb.Append(c < 0x21 || c > 0x7E || "()<>[]{}/%#".IndexOf((char)c) >= 0 ? "#" + c.ToString("X2") : ((char)c).ToString());
                    Write(output, sb.ToString());
                    break;
                case PdfRef r:
                    Write(output, $"{r.Number} {r.Generation} R");
                    break;
                case PdfString s when s.Hex:
                    Write(output, "<" + string.Concat(s.Bytes.Select(c => c.ToString("X2"))) + ">");
                    break;
                case PdfString s:
                    var literal = new StringBuilder("(");
                    foreach (var c in s.Bytes)
                        literal.Append(c == '(' || c == ')' || c == '\\' ? "\\" + (char)c
                            : c < 0x20 || c > 0x7E ? "\\" + Convert.ToString(c, 8).PadLeft(3, '0')
                            : ((char)c).ToString());
                    Write(output, literal.Append(')').ToString());
                    break;
                case List<object> array:
                    Write(output, "[");
                    for (int i = 0; i < array.Count; i++)
                    {
                        if (i > 0)
                            Write(output, " ");
                        WriteObject(output, array[i]);
                    }
                    Write(output, "]");
                    break;
                case Dictionary<string, object> dict:
                    Write(output, "<<");
                    foreach (var pair in dict)
                    {
                        WriteObject(output, new PdfName(pair.Key));
                        Write(output, " ");
                        WriteObject(output, pair.Value);
                    }
                    Write(output, ">>");
                    break;
                case PdfStream stream:
                    // Length is rewritten from the bytes actually held, so edited stream data
                    // stays consistent with its header.
                    var header = new Dictionary<string, object>(stream.Dict) { ["Length"] = (double)stream.Data.Length };
                    WriteObject(output, header);
                    Write(output, "\nstream\n");
                    output.Write(stream.Data, 0, stream.Data.Length);
                    Write(output, "\nendstream");
                    break;
                default:
                    throw new ArgumentException("Not a PDF object: " + value.GetType());
            }
        }

        /// <summary>
        /// Reads PDF objects from bytes, starting at a position.
        /// </summary>
        private sealed class Reader
        {
            private readonly byte[] b;

            public Reader(byte[] bytes, int position)
            {
                b = bytes;
                Position = position;
            }

            public int Position { get; private set; }

            private static bool IsWhite(byte c) => c == 0 || c == 9 || c == 10 || c == 12 || c == 13 || c == 32;
            private static bool IsDelimiter(byte c) => "()<>[]{}/%".IndexOf((char)c) >= 0;

            public void SkipWhite()
            {
                while (Position < b.Length)
                {
                    if (IsWhite(b[Position]))
                        Position++;
                    else if (b[Position] == '%')
                        while (Position < b.Length && b[Position] != '\n' && b[Position] != '\r')
                            Position++;
                    else
                        break;
                }
            }

            private string Token()
            {
                int start = Position;
                while (Position < b.Length && !IsWhite(b[Position]) && !IsDelimiter(b[Position]))
                    Position++;
                return Encoding.Latin1.GetString(b, start, Position - start);
            }

            private bool Keyword(string word)
            {
                SkipWhite();
                int start = Position;
                if (Token() == word)
                    return true;
                Position = start;
                return false;
            }

            /// <summary>
            /// "n g obj", an object, a stream's data if it is one, "endobj".
            /// </summary>
            public (int Number, int Generation, object Value) ReadIndirect()
            {
                SkipWhite();
                int number = int.Parse(Token(), CultureInfo.InvariantCulture);
                SkipWhite();
                int generation = int.Parse(Token(), CultureInfo.InvariantCulture);
                if (!Keyword("obj"))
                    throw new FormatException("obj expected at " + Position);
                var value = ReadObject();
                if (value is Dictionary<string, object> dict && Keyword("stream"))
                    value = ReadStreamData(dict);
                Keyword("endobj");
                return (number, generation, value);
            }

            private PdfStream ReadStreamData(Dictionary<string, object> dict)
            {
                if (Position < b.Length && b[Position] == '\r')
                    Position++;
                if (Position < b.Length && b[Position] == '\n')
                    Position++;
                int start = Position, end = -1;
                // The declared Length is used only when endstream follows it; otherwise the data
                // runs to the first endstream, less one trailing LF, CR or CR LF.
                if (dict.Get("Length") is double length && start + (int)length <= b.Length)
                {
                    var after = new Reader(b, start + (int)length);
                    if (after.Keyword("endstream"))
                    {
                        end = start + (int)length;
                        Position = after.Position;
                    }
                }
                if (end < 0)
                {
                    int found = b.AsSpan(start).IndexOf("endstream"u8);
                    if (found < 0)
                        throw new FormatException("endstream missing");
                    Position = start + found + 9;
                    end = start + found;
                    if (end > start && b[end - 1] == '\n')
                        end--;
                    if (end > start && b[end - 1] == '\r')
                        end--;
                }
                return new PdfStream(dict, b.AsSpan(start, end - start).ToArray());
            }

            public object ReadObject()
            {
                SkipWhite();
                if (Position >= b.Length)
                    throw new FormatException("Unexpected end of data");
                byte c = b[Position];
                switch (c)
                {
                    case (byte)'/':
                        Position++;
                        return new PdfName(DecodeName(Token()));
                    case (byte)'(':
                        return ReadLiteral();
                    case (byte)'<' when Position + 1 < b.Length && b[Position + 1] == '<':
                        Position += 2;
                        var dict = new Dictionary<string, object>();
                        while (true)
                        {
                            SkipWhite();
                            if (Position + 1 < b.Length && b[Position] == '>' && b[Position + 1] == '>')
                            {
                                Position += 2;
                                return dict;
                            }
                            if (!(ReadObject() is PdfName key))
                                throw new FormatException("Name expected in dictionary at " + Position);
                            dict[key.Value] = ReadObject();
                        }
                    case (byte)'<':
                        return ReadHex();
                    case (byte)'[':
                        Position++;
                        var array = new List<object>();
                        while (true)
                        {
                            SkipWhite();
                            if (Position < b.Length && b[Position] == ']')
                            {
                                Position++;
                                return array;
                            }
                            array.Add(ReadObject());
                        }
                }
                int start = Position;
                string token = Token();
                if (token == "true" || token == "false")
                    return token == "true";
                if (token == "null")
                    return PdfNull.Value;
                if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) || token.Length == 0)
                    throw new FormatException($"Unexpected '{token}' at {start}");
                // An unsigned integer may begin "n g R", so the next token is peeked and the
                // position restored when no R follows.
                if (int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out var objectNumber))
                {
                    // "n g R" is a reference.
                    int after = Position;
                    SkipWhite();
                    if (int.TryParse(Token(), NumberStyles.None, CultureInfo.InvariantCulture, out var generation) && Keyword("R"))
                        return new PdfRef(objectNumber, generation);
                    Position = after;
                }
                return number;
            }

            private static string DecodeName(string raw)
            {
                if (raw.IndexOf('#') < 0)
                    return raw;
                var bytes = new List<byte>();
                for (int i = 0; i < raw.Length; i++)
                {
                    if (raw[i] == '#' && i + 2 < raw.Length && byte.TryParse(raw.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                    {
                        bytes.Add(v);
                        i += 2;
                    }
                    else
                        bytes.Add((byte)raw[i]);
                }
                return Encoding.UTF8.GetString(bytes.ToArray());
            }

            private PdfString ReadLiteral()
            {
                Position++;
                var bytes = new List<byte>();
                int depth = 1;
                while (Position < b.Length)
                {
                    byte c = b[Position++];
                    if (c == '\\' && Position < b.Length)
                    {
                        byte e = b[Position++];
                        switch (e)
                        {
                            case (byte)'n': bytes.Add(10); break;
                            case (byte)'r': bytes.Add(13); break;
                            case (byte)'t': bytes.Add(9); break;
                            case (byte)'b': bytes.Add(8); break;
                            case (byte)'f': bytes.Add(12); break;
                            case (byte)'\r':
                                if (Position < b.Length && b[Position] == '\n')
                                    Position++;
                                break;
                            case (byte)'\n':
                                break;
                            default:
                                if (e >= '0' && e <= '7')
                                {
                                    int v = e - '0';
                                    for (int i = 0; i < 2 && Position < b.Length && b[Position] >= '0' && b[Position] <= '7'; i++)
                                        v = v * 8 + (b[Position++] - '0');
                                    bytes.Add((byte)v);
                                }
                                else
                                    bytes.Add(e);
                                break;
                        }
                        continue;
                    }
                    if (c == '(')
                        depth++;
                    else if (c == ')' && --depth == 0)
                        break;
                    bytes.Add(c);
                }
                return new PdfString(bytes.ToArray(), false);
            }

            private PdfString ReadHex()
            {
                Position++;
                var digits = new StringBuilder();
                while (Position < b.Length && b[Position] != '>')
                {
                    if (!IsWhite(b[Position]))
                        digits.Append((char)b[Position]);
                    Position++;
                }
                Position++;
                // An odd digit count is padded with 0, so <ABC> reads as the bytes AB C0.
                if (digits.Length % 2 == 1)
                    digits.Append('0');
                var bytes = new byte[digits.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                    bytes[i] = byte.Parse(digits.ToString(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return new PdfString(bytes, true);
            }
        }
    }
}
