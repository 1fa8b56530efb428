// Stand-in server: the buildings' 3D models from the seed: each building's elements with their
// properties and the model's view filters, which the model download brings to the app.
using System.Collections.Generic;
using BIMProxy;
using BimServer.Shared.Lucene;

namespace FieldServer
{
	public partial class Store
	{
		public List<SeedBimModel> BimModels { get; set; } = new List<SeedBimModel>();
	}

	public class SeedBimModel
	{
		public int BuildingBaseID { get; set; }
		public List<ViewElementUI> Elements { get; set; } = new List<ViewElementUI>();
		public List<ViewElementFilter> Filters { get; set; } = new List<ViewElementFilter>();
	}
}
