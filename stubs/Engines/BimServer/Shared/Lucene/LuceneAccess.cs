// Stand-in for the model's element index (a Lucene index the model download brings; not rebuilt
// here): the file elements.xml in the model's elements folder, a list of ViewElementUI in the RPC
// codec's format (<Elements><Item>...), written by the model download and searched here.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CalbedexShared.RPC;

namespace BimServer.Shared.Lucene
{
    public static class LuceneAccess
    {
        const string IndexFileName = "elements.xml";

        /// <summary>
        /// The elements with those unique IDs, in index order; null when the folder holds no
        /// index.
        /// </summary>
        public static List<ViewElementUI> GetElements(string elementsDirName, List<string> uniqueIDs)
        {
            var wanted = new HashSet<string>(uniqueIDs ?? new List<string>());
            return ReadAll(elementsDirName)?.Where(e => e.UniqueID != null && wanted.Contains(e.UniqueID)).ToList();
        }

        /// <summary>
        /// Every element of the index; null when the folder holds no index.
        /// </summary>
        public static List<ViewElementUI> ReadAll(string elementsDirName)
        {
            if (string.IsNullOrEmpty(elementsDirName))
                return null;
            var path = Path.Combine(elementsDirName, IndexFileName);
            if (!File.Exists(path))
                return null;
            return RpcSerializer.Deserialize<List<ViewElementUI>>(XElement.Load(path)) ?? new List<ViewElementUI>();
        }

        /// <summary>
        /// Writes the index of a downloaded model.
        /// </summary>
        public static void WriteAll(string elementsDirName, List<ViewElementUI> elements)
        {
            Directory.CreateDirectory(elementsDirName);
            RpcSerializer.Serialize("Elements", typeof(List<ViewElementUI>), elements ?? new List<ViewElementUI>())
                .Save(Path.Combine(elementsDirName, IndexFileName));
        }
    }
}
