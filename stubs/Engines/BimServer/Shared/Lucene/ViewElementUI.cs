// Stand-in for a building element of the model's element index (a Lucene index the model download
// brings; not rebuilt here): its IDs, name, render colour and property lists.
using System.Collections.Generic;

namespace BimServer.Shared.Lucene
{
    public class ViewElementUI
    {
        public class KeyValue
        {
            public string Key { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// The element's number in the model.
        /// </summary>
        public int ElementID { get; set; }

        public string UniqueID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The colour the renderer paints the element with for picking and filtering; the 3D
        /// view stand-in uses the element ID.
        /// </summary>
        public int RenderColor { get; set; }

        public List<KeyValue> Properties { get; set; } = new List<KeyValue>();
        public List<KeyValue> NativesProperties { get; set; } = new List<KeyValue>();
        public List<KeyValue> References { get; set; } = new List<KeyValue>();
    }
}
