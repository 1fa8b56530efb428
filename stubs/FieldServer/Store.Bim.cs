// Stand-in server: the BIM data of the projects' sites from the seed (buildings, levels with their
// rooms, drawings with their scale, size and links, markups and file mappings); the drawing
// hierarchy and the drawings' geometry are computed from it.
using System.Collections.Generic;
using System.Linq;
using BIMProxy;
using Field.Service;

namespace FieldServer
{
	public partial class Store
	{
		public SeedBim Bim { get; set; } = new SeedBim();

		public readonly object BimLock = new object();
	}

	public class SeedBim
	{
		public List<SeedSite> Sites { get; set; } = new List<SeedSite>();

		public SeedSite SiteOfRights(int siteRightsID) => Sites.FirstOrDefault(s => s.SiteRightsIDs.Contains(siteRightsID));

		public SeedSite SiteOfProject(ProjectItem project) => project == null ? null : SiteOfRights(project.SiteRightsID);
	}

	/// <summary>
	/// A BIM site, reached through the projects whose site rights are listed.
	/// </summary>
	public class SeedSite
	{
		public int ID { get; set; }
		public List<int> SiteRightsIDs { get; set; } = new List<int>();
		public bool IsMetric { get; set; } = true;
		public string ElementIDProperty { get; set; }
		public int Revision { get; set; } = 1;
		public int GisRevision { get; set; } = 1;
		/// <summary>
		/// The EPSG grid file: one "code;definition" a line.
		/// </summary>
		public List<string> EPSGGrid { get; set; } = new List<string>();
		public List<SeedBuilding> Buildings { get; set; } = new List<SeedBuilding>();
		public List<SeedMarkup> Markups { get; set; } = new List<SeedMarkup>();
		public List<DrawingFileMapping> FileMappings { get; set; } = new List<DrawingFileMapping>();

		public IEnumerable<SeedDrawing> Drawings => Buildings.SelectMany(b => b.Drawings);

		public SeedBuilding BuildingOf(SeedDrawing drawing) => Buildings.FirstOrDefault(b => b.Drawings.Contains(drawing));
	}

	public class SeedBuilding
	{
		public ViewBuilding Building { get; set; }
		public ViewBuildingTransform Transform { get; set; }
		public int Revision { get; set; } = 1;
		public List<SeedLevel> Levels { get; set; } = new List<SeedLevel>();
		public List<SeedDrawing> Drawings { get; set; } = new List<SeedDrawing>();
	}

	public class SeedLevel : ViewLevel
	{
		public List<ViewRoom> Rooms { get; set; } = new List<ViewRoom>();
	}

	/// <summary>
	/// A drawing of a level: Width and Height are its image in pixels, Scale metres per pixel;
	/// the drawing's (u, v) are metres on the level, from its lower left corner.
	/// </summary>
	public class SeedDrawing
	{
		public int ID { get; set; }
		public string ExternalID { get; set; }
		public string Name { get; set; }
		public string LevelExternalID { get; set; }
		public string Discipline { get; set; }
		public double? Scale { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		/// <summary>
		/// The links that sit on this drawing, each with the drawing it opens as its DrawingID.
		/// </summary>
		public List<APP_DrawingLink> Links { get; set; } = new List<APP_DrawingLink>();
	}

	public class SeedMarkup : APP_DrawingMarkup
	{
		public int DrawingID { get; set; }
	}
}
