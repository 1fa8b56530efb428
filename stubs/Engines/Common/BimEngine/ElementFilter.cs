// Stand-in for the 3D engine's element filter (decides per element what the GPU draws; not rebuilt
// here): keeps which view filter is applied and which elements are hidden or marked, in the engine
// it was made for. Filter descriptors are kept as given, not evaluated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Calbedex.Shared.Geometry2D;

namespace Common.BimEngine
{
    public class ElementFilter
    {
        public enum FilterKind
        {
            Intersection,
            Union
        }

        public enum ContourCriteria
        {
            OneElement,
            AllElements
        }

        readonly Engine engine;

        /// <summary>
        /// The view filter applied; 0 for none.
        /// </summary>
        public int FilterID => engine.FilterID;

        /// <summary>
        /// The highest element ID the filter covers.
        /// </summary>
        public int MaxID { get; private set; }

        public ElementFilter(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// Shows every element again, unmarked and unfiltered, for a model whose IDs go up to
        /// maxID.
        /// </summary>
        public void Reset(int maxID)
        {
            MaxID = maxID;
            engine.ShowAll();
            engine.Marked = 0;
            engine.FilterID = 0;
            engine.FilterDescriptor = null;
            engine.ExtraFilters = new List<XElement>();
        }

        /// <summary>
        /// Applies the building's view filter of that ID from the downloaded model (0: none), then
        /// calls done.
        /// </summary>
        /// <param name="inBackground">Whether the filter is read off the calling thread.</param>
        public void SetFromFile(int buildingBaseID, int filterID, Action done, bool inBackground)
        {
            void Apply()
            {
                var filter = engine.Model?.Filters?.FirstOrDefault(f => f.ID == filterID);
                engine.FilterID = filter?.ID ?? 0;
                engine.FilterDescriptor = filter?.Descriptor;
                engine.ExtraFilters = new List<XElement>();
                done?.Invoke();
            }

            if (inBackground)
                Task.Run(Apply);
            else
                Apply();
        }

        /// <summary>
        /// Applies a view filter with further descriptors (such as a zone clip).
        /// </summary>
        public void ApplyFilter(string elementsDirName, int maxID, string elementIDProperty, string root, int? filterID, string descriptor, List<XElement> filters)
        {
            MaxID = maxID;
            engine.FilterID = filterID ?? 0;
            engine.FilterDescriptor = descriptor;
            engine.ExtraFilters = filters?.ToList() ?? new List<XElement>();
        }

        /// <summary>
        /// Highlights the element; 0 for none.
        /// </summary>
        public void SetMarked(int elementID)
        {
            engine.Marked = elementID;
        }

        /// <summary>
        /// Hides the element drawn with that colour (its element ID).
        /// </summary>
        public void AddHidden(int color)
        {
            engine.Hide(color);
        }

        /// <summary>
        /// A filter descriptor that keeps the elements within the zone: its contours in the
        /// horizontal plane, between minY and maxY.
        /// </summary>
        public static XElement GetFilterDescriptorForZone(List<Double2>[] contours, double minY, double maxY, FilterKind kind, ContourCriteria criteria)
        {
            return new XElement("Zone",
                new XAttribute("kind", kind),
                new XAttribute("criteria", criteria),
                new XAttribute("minY", minY.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("maxY", maxY.ToString(CultureInfo.InvariantCulture)),
                (contours ?? new List<Double2>[0]).Select(contour => new XElement("Contour",
                    (contour ?? new List<Double2>()).Select(p => new XElement("P",
                        new XAttribute("x", p.X.ToString(CultureInfo.InvariantCulture)),
                        new XAttribute("z", p.Y.ToString(CultureInfo.InvariantCulture)))))));
        }
    }
}
