/*
 * Declares the location a Field sync action carries: its project, a drawing and a level by
 * external ID, a 2D view point, an optional 3D target, optional latitude and longitude, and the
 * kind of location used.
 */
using Newtonsoft.Json;
using Common.Caching.Synchronization;
using Common.Models;
using Field.Services;

namespace Field.Caching.Synchronization
{
	public interface IFieldSyncAction // Only used in Field module. Do not share with others.
	{
		int ProjectID { get; set; }
		string DrawingExternalID { get; set; }
		string LevelExternalID { get; set; }
		double View2U { get; set; }
		double View2V { get; set; }
		double? Target3X { get; set; }
		double? Target3Y { get; set; }
		double? Target3Z { get; set; }
		double? Latitude { get; set; }
		double? Longitude { get; set; }
		LocationType LocationType { get; set; }
	}
}
