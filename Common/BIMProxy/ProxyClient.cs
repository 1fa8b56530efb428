using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CalbedexShared.RPC;

namespace BIMProxy
{
	/// <summary>
	/// The BIM service: sites, buildings, levels, drawings and rooms. Every command carries the
	/// user's auth and the site rights id first, then its own arguments.
	/// </summary>
	public class ProxyClient : BaseClient
	{
		readonly string _auth;
		readonly int _siteRightsID;
		int _pending;

		/// <summary>
		/// Runs once the last pending Begin... call of this client has finished (its callback or
		/// error handler has returned), so calls begun inside a callback are waited for too.
		/// </summary>
		public EventHandler AllCompleted;

		public ProxyClient(string auth, int siteRightsID, string url) : base(url)
		{
			_auth = auth;
			_siteRightsID = siteRightsID;
		}

		protected CommandBuilder NewCommand(string name)
		{
			return new CommandBuilder(name, 1)
				.AddArgumentSimple<string>("auth", _auth)
				.AddArgumentSimple<int>("siteRightsID", _siteRightsID);
		}

		/// <summary>
		/// Like BeginSendCommand, counted for AllCompleted; an exception thrown by the callback
		/// goes to the error handler.
		/// </summary>
		void Begin<T>(CommandBuilder cmd, Action<Exception, XElement> errorhandler, Action<T> callback)
		{
			Interlocked.Increment(ref _pending);
			BeginSendCommand<T>(cmd, (e, x) =>
			{
				try
				{
					errorhandler?.Invoke(e, x);
				}
				finally
				{
					Completed();
				}
			}, result =>
			{
				try
				{
					callback?.Invoke(result);
				}
				catch (Exception e)
				{
					errorhandler?.Invoke(e, null);
				}
				finally
				{
					Completed();
				}
			});
		}

		void Completed()
		{
			if (Interlocked.Decrement(ref _pending) == 0)
				AllCompleted?.Invoke(this, EventArgs.Empty);
		}

		public void BeginSiteRightsGet(Action<Exception, XElement> errorhandler, Action<ViewSiteRight> callback)
		{
			Begin(NewCommand("SiteRightsGet"), errorhandler, callback);
		}

		public ViewSite SiteGet(int siteID)
		{
			var cmd = NewCommand("SiteGet")
				.AddArgumentSimple<int>("siteID", siteID);
			return SendCommand<ViewSite>(cmd);
		}

		/// <summary>
		/// A tag that changes whenever the site's BIM data (or, with a building base id, that
		/// building's data) changes.
		/// </summary>
		public string CacheTagGet2(int siteID, int? buildingBaseID)
		{
			return SendCommand<string>(CacheTagGet2Command(siteID, buildingBaseID));
		}

		public void BeginCacheTagGet2(int siteID, int? buildingBaseID, Action<Exception, XElement> errorhandler, Action<string> callback)
		{
			Begin(CacheTagGet2Command(siteID, buildingBaseID), errorhandler, callback);
		}

		CommandBuilder CacheTagGet2Command(int siteID, int? buildingBaseID)
		{
			return NewCommand("CacheTagGet2")
				.AddArgumentSimple<int>("siteID", siteID)
				.AddArgumentSimple<int?>("buildingBaseID", buildingBaseID);
		}

		/// <summary>
		/// A tag that changes whenever the site's GIS mapping (the EPSG grid) changes.
		/// </summary>
		public string CacheTagGISMappingGet(int siteID)
		{
			var cmd = NewCommand("CacheTagGISMappingGet")
				.AddArgumentSimple<int>("siteID", siteID);
			return SendCommand<string>(cmd);
		}

		public List<ViewBuilding> BuildingGetForSite(int siteID, bool latestRevisionOnly)
		{
			var cmd = NewCommand("BuildingGetForSite")
				.AddArgumentSimple<int>("siteID", siteID)
				.AddArgumentSimple<bool>("latestRevisionOnly", latestRevisionOnly);
			return SendCommand<List<ViewBuilding>>(cmd) ?? new List<ViewBuilding>();
		}

		public List<ViewBuildingTransform> BuildingTransformGetForSite(int siteID)
		{
			var cmd = NewCommand("BuildingTransformGetForSite")
				.AddArgumentSimple<int>("siteID", siteID);
			return SendCommand<List<ViewBuildingTransform>>(cmd) ?? new List<ViewBuildingTransform>();
		}

		public List<ViewLevel> LevelGetForBuilding(int buildingID, bool includeHeightLevels)
		{
			var cmd = NewCommand("LevelGetForBuilding")
				.AddArgumentSimple<int>("buildingID", buildingID)
				.AddArgumentSimple<bool>("includeHeightLevels", includeHeightLevels);
			return SendCommand<List<ViewLevel>>(cmd);
		}

		public List<ViewBuildingModel> BuildingModelGetForBuilding(int buildingID, bool includeDeleted)
		{
			var cmd = NewCommand("BuildingModelGetForBuilding")
				.AddArgumentSimple<int>("buildingID", buildingID)
				.AddArgumentSimple<bool>("includeDeleted", includeDeleted);
			return SendCommand<List<ViewBuildingModel>>(cmd) ?? new List<ViewBuildingModel>();
		}

		public async Task<ViewBuildingModel> BuildingModelGetFromDrawingAsync(int drawingID)
		{
			var cmd = NewCommand("BuildingModelGetFromDrawing")
				.AddArgumentSimple<int>("drawingID", drawingID);
			return await SendCommandAsync<ViewBuildingModel>(cmd);
		}

		public List<DrawingHierarchyItem> DrawingHierarchyGet(int siteID, int buildingBaseID)
		{
			var cmd = NewCommand("DrawingHierarchyGet")
				.AddArgumentSimple<int>("siteID", siteID)
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID);
			return SendCommand<List<DrawingHierarchyItem>>(cmd);
		}

		public async Task<ViewDrawing> DrawingGetAsync(int drawingID, int? buildingBaseID = null)
		{
			var cmd = NewCommand("DrawingGet")
				.AddArgumentSimple<int>("drawingID", drawingID)
				.AddArgumentSimple<int?>("buildingBaseID", buildingBaseID);
			return await SendCommandAsync<ViewDrawing>(cmd);
		}

		/// <summary>
		/// The drawing with this external id in the building, by its base id.
		/// </summary>
		public async Task<ViewDrawing> DrawingGetFromExternalIDBaseBuildingAsync(int buildingBaseID, string externalID, bool includeDeleted, bool latestRevision)
		{
			var cmd = NewCommand("DrawingGetFromExternalIDBaseBuilding")
				.AddArgumentSimple<int>("buildingBaseID", buildingBaseID)
				.AddArgumentSimple<string>("externalID", externalID)
				.AddArgumentSimple<bool>("includeDeleted", includeDeleted)
				.AddArgumentSimple<bool>("latestRevision", latestRevision);
			return await SendCommandAsync<ViewDrawing>(cmd);
		}

		public ResponseRoom RoomGetForLevel(int levelID)
		{
			return SendCommand<ResponseRoom>(RoomGetForLevelCommand(levelID));
		}

		public void BeginRoomGetForLevel(int levelID, Action<Exception, XElement> errorhandler, Action<ResponseRoom> callback)
		{
			Begin(RoomGetForLevelCommand(levelID), errorhandler, callback);
		}

		CommandBuilder RoomGetForLevelCommand(int levelID)
		{
			return NewCommand("RoomGetForLevel")
				.AddArgumentSimple<int>("levelID", levelID);
		}

		/// <summary>
		/// One room, by the building revision's id and the room's external id, with its
		/// parameters.
		/// </summary>
		public void BeginRoomGet(int buildingID, string roomExternalID, Action<Exception, XElement> errorhandler, Action<ResponseRoom> callback)
		{
			var cmd = NewCommand("RoomGet")
				.AddArgumentSimple<int>("buildingID", buildingID)
				.AddArgumentSimple<string>("roomExternalID", roomExternalID);
			Begin(cmd, errorhandler, callback);
		}
	}
}
