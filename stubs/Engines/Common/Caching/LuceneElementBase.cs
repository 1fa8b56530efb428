// Stand-in for the element index lookups (searches the model's Lucene index; not rebuilt here): an
// element's properties and name by its element ID, read through LuceneAccess.
using System;
using System.Collections.Generic;
using System.Linq;
using BimServer.Shared.Lucene;

namespace Common.Caching
{
    public class LuceneElementBase
    {
        /// <summary>
        /// Whether the site measures in metric units.
        /// </summary>
        public static bool IsMetric { get; set; } = true;

        /// <summary>
        /// The element property that holds the element's own (global) ID; when unset or missing
        /// the element's unique ID is used.
        /// </summary>
        public static string BimIDProperty { get; set; }

        /// <summary>
        /// The index entries of the element; null when the lookup failed, after reporting the
        /// error.
        /// </summary>
        public static List<ViewElementUI> GetBimElementProperties(string elementsDirName, int elementID, Action<Exception> onError)
        {
            try
            {
                return LuceneAccess.ReadAll(elementsDirName)?.Where(e => e.ElementID == elementID).ToList();
            }
            catch (Exception e)
            {
                onError?.Invoke(e);
                return null;
            }
        }

        /// <summary>
        /// The element's name and global ID; both null when it is not in the index.
        /// </summary>
        public static (string name, string globalID) GetBimElementName(string elementsDirName, int elementID, Action<Exception> onError)
        {
            var element = GetBimElementProperties(elementsDirName, elementID, onError)?.FirstOrDefault();
            if (element == null)
                return (null, null);
            var globalID = string.IsNullOrEmpty(BimIDProperty) ? null
                : element.Properties.Concat(element.NativesProperties).FirstOrDefault(p => p.Key == BimIDProperty)?.Value;
            return (element.Name, globalID ?? element.UniqueID);
        }
    }
}
