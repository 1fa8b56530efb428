// Stand-in for the 3D engine (renders a building model with OpenGL; not rebuilt here): keeps the
// scene a 3D view shows and the element filter's state — elements hidden and marked, the view
// filter applied — so a host can list what the 3D view shows.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BimServer.Rendering;

namespace Common.BimEngine
{
    public class Engine
    {
        readonly HashSet<int> hidden = new HashSet<int>();

        /// <summary>
        /// The building the scene is of; -1 for an empty scene.
        /// </summary>
        public int BuildingID { get; private set; } = -1;

        public Loader.LoadedModelData Model { get; private set; }

        /// <summary>
        /// The element drawn highlighted; 0 for none.
        /// </summary>
        public int Marked { get; set; }

        /// <summary>
        /// The view filter applied; 0 for none.
        /// </summary>
        public int FilterID { get; set; }

        public string FilterDescriptor { get; set; }

        /// <summary>
        /// Further filter descriptors applied with the view filter, such as a zone clip.
        /// </summary>
        public List<XElement> ExtraFilters { get; set; } = new List<XElement>();

        public IReadOnlyCollection<int> Hidden
        {
            get
            {
                lock (hidden)
                {
                    return hidden.ToList();
                }
            }
        }

        /// <summary>
        /// The elements shown: the scene's nodes that are not hidden.
        /// </summary>
        public IReadOnlyList<SlimNode> VisibleNodes
        {
            get
            {
                var hiddenNow = new HashSet<int>(Hidden);
                return (Model?.Nodes ?? new List<SlimNode>()).Where(n => !hiddenNow.Contains(n.ElementID)).ToList();
            }
        }

        public void SetScene(int buildingID, Loader.LoadedModelData model)
        {
            BuildingID = buildingID;
            Model = model;
        }

        public void Hide(int elementID)
        {
            lock (hidden)
            {
                hidden.Add(elementID);
            }
        }

        public void ShowAll()
        {
            lock (hidden)
            {
                hidden.Clear();
            }
        }
    }
}
