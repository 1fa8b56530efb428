// Stand-in server: the 3D model download: a building's model (its elements with their properties
// and its view filters) as the app's model loader fetches it.
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace FieldServer
{
	public partial class FieldService
	{
		public static IResult BimModelDownload(Store store, int buildingBaseID)
		{
			var model = store.BimModels.FirstOrDefault(m => m.BuildingBaseID == buildingBaseID);
			return model == null ? Results.NotFound() : Results.Text(JsonConvert.SerializeObject(new { model.Elements, model.Filters }), "application/json");
		}
	}
}
