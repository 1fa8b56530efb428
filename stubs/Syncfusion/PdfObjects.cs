// Stand-in for the Syncfusion PDF library (not served here): the small PDF object model under
// PdfLoadedDocument and SfPdfViewer. Dictionaries are Dictionary<string, object> (keys without the
// slash), arrays List<object>, numbers double, booleans bool, null PdfNull.Value.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Syncfusion.Pdf.Parsing
{
    internal sealed class PdfName
    {
        public PdfName(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override bool Equals(object obj) => obj is PdfName other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => "/" + Value;
    }

    internal sealed class PdfRef
    {
        public PdfRef(int number, int generation)
        {
            Number = number;
            Generation = generation;
        }

        public int Number { get; }
        public int Generation { get; }
    }

    internal sealed class PdfNull
    {
        public static readonly PdfNull Value = new PdfNull();
    }

    internal sealed class PdfString
    {
        public PdfString(byte[] bytes, bool hex)
        {
            Bytes = bytes;
            Hex = hex;
        }

        public byte[] Bytes { get; }
        public bool Hex { get; }

        /// <summary>
        /// UTF-16BE or UTF-8 with their byte order marks, else PDFDocEncoding (read as Latin-1, which
        /// it matches outside 0x18-0x1F and 0x7F-0x9F).
        /// </summary>
        public string Text
        {
            get
            {
                if (Bytes.Length >= 2 && Bytes[0] == 0xFE && Bytes[1] == 0xFF)
                    return Encoding.BigEndianUnicode.GetString(Bytes, 2, Bytes.Length - 2);
                if (Bytes.Length >= 3 && Bytes[0] == 0xEF && Bytes[1] == 0xBB && Bytes[2] == 0xBF)
                    return Encoding.UTF8.GetString(Bytes, 3, Bytes.Length - 3);
                return Encoding.Latin1.GetString(Bytes);
            }
        }

        public static PdfString FromText(string text)
        {
            bool plain = text.All(c => c == '\n' || c == '\r' || c == '\t' || (c >= 0x20 && c < 0x7F) || (c >= 0xA0 && c <= 0xFF));
            if (plain)
                return new PdfString(Encoding.Latin1.GetBytes(text), false);
            return new PdfString(new byte[] { 0xFE, 0xFF }.Concat(Encoding.BigEndianUnicode.GetBytes(text)).ToArray(), true);
        }
    }

    internal sealed class PdfStream
    {
        public PdfStream(Dictionary<string, object> dict, byte[] data)
        {
            Dict = dict;
            Data = data;
        }

        public Dictionary<string, object> Dict { get; }

        /// <summary>
        /// The bytes as stored, still filtered.
        /// </summary>
        public byte[] Data { get; }

        /// <summary>
        /// The data unfiltered; only FlateDecode without predictor is known, other filters give null.
        /// </summary>
        public byte[] Decode()
        {
            var filter = Dict.Get("Filter");
            var filters = filter is List<object> list ? list : filter == null ? new List<object>() : new List<object> { filter };
            if (filters.Count == 0)
                return Data;
            if (filters.Count > 1 || !(filters[0] is PdfName name) || name.Value != "FlateDecode" || Dict.Get("DecodeParms") != null)
                return null;
            try
            {
                return Inflate(new ZLibStream(new MemoryStream(Data), CompressionMode.Decompress));
            }
            catch (InvalidDataException)
            {
                return Data.Length > 2 ? Inflate(new DeflateStream(new MemoryStream(Data, 2, Data.Length - 2), CompressionMode.Decompress)) : null;
            }
        }

        private static byte[] Inflate(Stream stream)
        {
            using (stream)
            using (var output = new MemoryStream())
            {
                stream.CopyTo(output);
                return output.ToArray();
            }
        }
    }

    internal static class PdfDict
    {
        public static object Get(this Dictionary<string, object> dict, string key)
        {
            return dict != null && dict.TryGetValue(key, out var value) ? value : null;
        }

        public static bool IsType(this Dictionary<string, object> dict, string type)
        {
            return dict.Get("Type") is PdfName name && name.Value == type;
        }
    }
}
