/*
 * Places registrations such as tasks, checklists, control plan registrations, captures, drafts and
 * drawing links on the selected drawing or map, turns them into colored, labeled signs, finds the
 * ones near a tap and opens the matching page. The IncludeOnDrawing overloads decide whether a
 * registration belongs to a selection, and the GetMapPosition overloads resolve its 2D position.
 * GetSigns joins these for both synced items and pending outbox actions, and hides a synced item
 * while an outbox action for it exists. The nearest-registration methods measure tap distance in
 * canvas space against the same sign text. Further helpers count registrations per hierarchy item,
 * with a task count cache that SetTasksChanged clears, and build breadcrumbs, local tile paths and
 * default filters from project settings.
 */
using BIMProxy;
using Calbedex.Shared.Geometry2D;
using Calbedex.Shared.Geometry3D;
using Field.Caching;
using Field.Controls;
using Field.Models;
using Field.Service;
using Field.ViewModels;
using Field.Views;
using Field.Views.Popups;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Common.DependencyServices;
using Common.Caching.Synchronization;
using Common.Caching;
using Common.Extensions;
using BimServer.Rendering;
using Common.Overlay;
using Common.Controls;
using Common.Models;
using System.Threading.Tasks;
using Field.Caching.Synchronization;
using BimServer.Shared;
using Common.Utilities;
using System.Xml.Linq;
using System.IO.Compression;
using CalbedexID.ClientLib;
using System.Windows.Input;

namespace Field.Utilities
{
/// <summary>
/// Stateless static helpers, except for the task count cache shared by GetCount and
/// SetTasksChanged.
/// </summary>
public class DrawingUtilities
	{
		/// <summary>
		/// File that must exist inside a drawing's local tile folder for LocalDrawingExists to
		/// report the drawing as downloaded.
		/// </summary>
		public const string MAP_PROPERTIES = "MapProperties.xml";
		public const string IMAGE_PROPERTIES = "ImageProperties.xml";
		public const string HEIGHT_MAP_PROPERTIES = "HeightMapProperties.xml";

		/// <summary>
		/// Guards every read and write of DrawingHierarchyItemToTaskCount, because GetCount and
		/// SetTasksChanged may run on different threads.
		/// </summary>
		private static readonly object CountLocker = new object();

		/// <summary>
		/// Caches task counts keyed only by hierarchy item, so a cached count is returned whatever
		/// tasks or filter are passed later, until SetTasksChanged replaces the dictionary.
		/// </summary>
		private static Dictionary<DrawingHierarchyItem, int> DrawingHierarchyItemToTaskCount = new Dictionary<DrawingHierarchyItem, int>();

		/// <summary>
		/// Opens the drawing tree modally, wrapped in an ExtendedNavigationPage so the tree gets
		/// its own navigation bar, and hands the picked selection to callback; itemToCount, when
		/// given, supplies per-item counts to the tree.
		/// </summary>
		public static void ShowDrawingSelection(Action<BimSelection> callback, INavigation navigation, BimSelection selection, Func<DrawingHierarchyItem, int> itemToCount = null)
		{
			DrawingSelectionTreePage drawingSelectionPage = new DrawingSelectionTreePage(callback, selection, itemToCount);
			ExtendedNavigationPage container = new ExtendedNavigationPage(drawingSelectionPage);
			navigation.PushModalAsyncFixed(container);
		}

		/// <summary>
		/// Returns a one-element list, or null when the draft, its location or its position can't
		/// be resolved.
		/// </summary>
		public static List<Double2> GetMapPositions(BimSelection selection, APP_Draft draft)
		{

			return ToMapPositionList(GetMapPosition(selection, draft?.Location));

		}

		/// <summary>
		/// A drawing link carries only U and V, which are passed as the latitude/longitude argument
		/// with no map or target. On a Map selection that yields (U, V) directly, on a drawing it
		/// needs the selection's GIS transform, and the map fallback never applies because map is
		/// null.
		/// </summary>
		public static List<Double2> GetMapPositions(BimSelection selection, APP_DrawingLink drawingLink)
		{
			// The link's own drawing and level are not used; the selection's IDs are passed as the
			// registration IDs instead.
			Double2? latLong = new Double2(drawingLink.U, drawingLink.V);
			return ToMapPositionList(GetMapPosition(selection, selection.DrawingExternalID, selection.LevelExternalID, latLong, null, null));
		}

		/// <summary>
		/// Works for any outbox action, reading its registration IDs and its map,
		/// latitude/longitude and 3D target coordinates.
		/// </summary>
		public static List<Double2> GetMapPositions<T>(BimSelection selection, T action) where T : IFieldSyncAction
		{


			return ToMapPositionList(GetMapPosition(selection, action.DrawingExternalID, action.LevelExternalID, action.GetMap(), action.GetLatitudeLongitude(), action.GetTarget()));
		}

		/// <summary>
		/// Null location gives null, so callers can use ToMapPositionList without a separate check.
		/// </summary>
		public static Double2? GetMapPosition(BimSelection selection, Field.Service.PostLocation location)
		{
			if (location == null)
			{
				return null;
			}

			return GetMapPosition(selection, location.DrawingExternalID, location.LevelExternalID, location.GetMap(), location.GetLatitudeLongitude(), location.GetTarget());
		}

		/// <summary>
		/// A checklist may have several locations, so this can return several positions, one for
		/// each location that resolves.
		/// </summary>
		public static List<Double2> GetMapPositions(BimSelection selection, ChecklistCompactItem c)
		{
			return GetMapPositions(selection, c?.Locations);
		}

		public static List<Double2> GetMapPosition(BimSelection selection, TaskCompactItem t)
		{
			return ToMapPositionList(GetMapPosition(selection, t?.Location));
		}

		public static List<Double2> GetMapPositions(BimSelection selection, APP_CaptureCompactItem item)
		{
			return ToMapPositionList(GetMapPosition(selection, item?.Location));
		}

		/// <summary>
		/// Locations that can't be placed are dropped rather than kept as nulls; a null list gives
		/// null, while a list with nothing placeable gives an empty list.
		/// </summary>
		public static List<Double2> GetMapPositions(BimSelection selection, List<LocationCompactItem> locations)
		{
			return locations?.Select(l => GetMapPosition(selection, l)).Where(l => l != null).Select(x => x.Value).ToList();
		}

		public static Double2? GetMapPosition(BimSelection selection, LocationCompactItem l)
		{
			if (l == null)
			{
				return null;
			}
			return GetMapPosition(selection, l.DrawingExternalID, l.LevelExternalID, l.GetMap(), l.GetLatitudeLongitude(), l.GetTarget());
		}

		/// <summary>
		/// Resolves one registration to a 2D position on the selection. In Map mode it returns
		/// latitude/longitude, falling back to map. Otherwise it projects a 3D target through the
		/// selection's mapping, deriving the target from latitude/longitude through the GIS
		/// transform when needed. As a last resort it uses the stored map coordinates, but only
		/// when the registration shares the selection's level or drawing.
		/// </summary>
		public static Double2? GetMapPosition(BimSelection selection, string registrationDrawingExternalID, string registrationLevelExternalID, Double2? map, Double2? latitudeLongitude, Double3? target)
		{
			if (selection == null)
				{
				return null;
				}

			if (selection.LocationType == LocationType.Map)
			{
				// Latitude/longitude wins over map coordinates on a map, because it is geographic
				// and doesn't depend on any drawing.
				return latitudeLongitude != null ? latitudeLongitude : map;
			}
			else
			{
				// An existing 3D target is kept; the GIS conversion only fills in a target that is
				// missing.
				if (!target.HasValue && latitudeLongitude != null && selection.GisTransform != null)
				{
					target = selection.GisTransform.LatLongToWorld(latitudeLongitude.Value);
				}

				// Projection needs a target whose X is not effectively zero, a mapping whose U
				// vector has nonzero length, and a placed level. For example, a target of (0, 5,
				// 3) fails the X check and falls through to the map fallback.
				if (target != null && Math.Abs(target.Value.X) > 0.0000001 && selection.Mapping.UVec.Length() > 0.0000001 && selection.Level?.IsPlaced() == true)
				{
					return selection.Mapping.To2D(target.Value);
				}
				else
				{
					// Either match is enough, so a registration on another drawing of the same
					// level still uses its map coordinates here.
					bool onSameLevelOrDrawing = registrationLevelExternalID == selection.LevelExternalID || registrationDrawingExternalID == selection.DrawingExternalID;
					if (map != null && onSameLevelOrDrawing)
				{
						return map.Value;
				}
				}
			}
			// Reached on a drawing when neither projection nor the same-level/drawing fallback
			// applies.
			return null;
		}

		/// <summary>
		/// Wraps a single optional position so single-location and multi-location registrations
		/// share the List-returning delegate shape used by the nearest-registration search.
		/// </summary>
		private static List<Double2> ToMapPositionList(Double2? position)
		{
			return position != null ? new List<Double2> { position.Value } : null;
		}

		
		/// <summary>
		/// Outbox actions are tested through their Location, just like synced items.
		/// </summary>
		public static bool IncludeOnDrawing<T>(BimSelection selection, FieldSyncAction<T> action, bool includeLevel = true) where T : new()
		{
				return IncludeOnDrawing(selection, action.Location, includeLevel);
		}

		public static bool IncludeOnDrawing(BimSelection selection, TaskCompactItem task, bool includeLevel = true)
		{
			return IncludeOnDrawing(selection, task.Location, includeLevel);
		}

		/// <summary>
		/// Only the first location decides membership, although GetMapPositions can place a sign
		/// for each location.
		/// </summary>
		public static bool IncludeOnDrawing(BimSelection selection, ChecklistCompactItem checklist, bool includeLevel = true)
		{
			LocationCompactItem location = checklist.Locations?.FirstOrDefault();
			return IncludeOnDrawing(selection, location, includeLevel);
		}

		public static bool IncludeOnDrawing(BimSelection selection, APP_CaptureCompactItem captureItem, bool includeLevel = true)
		{
			return IncludeOnDrawing(selection, captureItem.Location, includeLevel);
		}

		
		/// <summary>
		/// Used by hierarchy counting; the hierarchy item always acts as a Drawing-type selection,
		/// so Map-mode shortcuts never apply here.
		/// </summary>
		public static bool IncludeOnDrawing(DrawingHierarchyItem hierarchyItem, LocationCompactItem location, bool includeLevel = true)
		{

			return IncludeOnDrawing(hierarchyItem.Drawing?.ExternalID, hierarchyItem.LevelExternalID, LocationType.Drawing, location, includeLevel);
		}

		/// <summary>
		/// Adapts a BimSelection to the ID-based overload. For a building whose construction type
		/// is NotDefined and whose level is placed, every registration is accepted. Otherwise the
		/// level ID is used only when the level is placed, so registrations matched only by level
		/// are excluded on unplaced levels.
		/// </summary>
		public static bool IncludeOnDrawing(BimSelection selection, LocationCompactItem location, bool includeLevel = true)
		{
			string levelExternalID;

			if (selection?.Building?.ConstructionType == BIMProxy.BuildingConstructionTypeEnum.NotDefined && selection?.Level?.IsPlaced() == true)
			{
				return true;
			}
			else
			{
				levelExternalID = (selection?.Level?.IsPlaced() == true) ? (selection?.BimDrawing?.LevelExternalID) : null;
			}

			// A null selection gives NotRegistered and null IDs, so the ID-based overload returns
			// false unless the registration is map-only.
			return IncludeOnDrawing(selection?.BimDrawing?.DrawingExternalID, levelExternalID, selection?.LocationType ?? LocationType.NotRegistered, location, includeLevel);
		}

		/// <summary>
		/// Decides membership by IDs. Map views accept map registrations and any registration with
		/// latitude/longitude. Otherwise a registration with a drawing ID matches only that
		/// drawing, and one without a drawing matches by level ID. For example, with a selection on
		/// drawing D1, a registration on drawing D2 is rejected even if it shares the level.
		/// </summary>
		public static bool IncludeOnDrawing(string drawingExternalID, string levelExternalID, LocationType locationType, LocationCompactItem registration, bool includeLevel = true)
		{
			if (registration == null)
			{
				return false;
			}
			if (locationType == LocationType.Map && registration.GetLocationType() == LocationType.Map)
			{
				return true;
			}
			if (locationType == LocationType.Map)
			{
				if (registration.GetLatitudeLongitude() != null)
				{
					return true;
				}
			}
			// With no drawing and no level to compare against, nothing but the map cases above can
			// match.
			if (string.IsNullOrEmpty(drawingExternalID) && string.IsNullOrEmpty(levelExternalID))
			{
				return false;
			}

			if (!string.IsNullOrEmpty(registration.DrawingExternalID))
			{
				//tasks in a level (or ipad) should only be include from their drawing.
				return drawingExternalID == registration.DrawingExternalID;
			}
			else 
			{
				//tasks in a location tree (perhaps a child of a multi building - otherworldly) should only be included from their level, if they dont have a drawing.
				if (!(includeLevel || (string.IsNullOrEmpty(registration.DrawingExternalID) && !string.IsNullOrEmpty(registration.LevelExternalID))))
				{
					// Since the drawing ID is empty in this branch, this rejects early only when
					// includeLevel is false and the registration also has no level.
					return false;
				}

				// An empty registration level never matches, even if the selection's level ID is
				// also empty.
				return !string.IsNullOrEmpty(registration.LevelExternalID) && (levelExternalID == registration.LevelExternalID);
			
			}
		}

        /// <summary>
        /// Only the project-level hierarchy node shows map registrations, and only those carrying
        /// latitude/longitude; every other node type returns false here.
        /// </summary>
        private static bool IncludeOnMap(DrawingHierarchyItem item, LocationCompactItem location)
        {
            if (item.Type == DrawingHierarchyTypeEnum.ProjectLevel)
            {
                return location.GetLatitudeLongitude() != null;
            }
            return false;
        }
        /// <summary>
        /// Builds task signs for the selection. It returns null when the filter is missing or has
        /// no folder filters. When includeOutbox is set, synced tasks that have a pending action
        /// (matched by ObjectID to TaskID) are replaced by that action's sign in the unsent color.
        /// Each task gives at most one sign.
        /// </summary>
        public static TaskSignResult GetSigns(TaskFilter taskFilter, List<TaskCompactItem> allTasks, BimSelection selection, bool includeOutbox, bool includeDrafts)
		{
			if (taskFilter == null || !(taskFilter.Filters?.Any() == true))
			{
				return null;
			}

			var signs = new List<RegistrationSign>();
			// Outbox actions are read once for the project and reused both to hide synced tasks
			// and to draw unsent signs.
			var outboxItems = includeOutbox ? Outbox<TaskAction>.Instance.GetProjectActions().ToList() : new List<TaskAction>();

			var tasks = allTasks?.Where(task => taskFilter.IncludeItem(task) && IncludeOnDrawing(selection, task) && outboxItems.All(x => x.ObjectID != task.TaskID)).ToList();

			//tasks are updated when processing outbox. Do not remove from outbox and sync.
			outboxItems = outboxItems.Where(action => IncludeOnDrawing(selection, action) && !action.IsDraft).ToList();

			foreach (var task in tasks ?? new List<TaskCompactItem>())
			{
				var position = GetMapPosition(selection, task.Location);  

				if (position != null)
				{
					signs.Add(ToSign(task, position.Value));
				}
			}

			foreach (var action in outboxItems)
			{
				// An action whose position can't be resolved yields null and gets no sign.
				var positions = GetMapPositions(selection, action); 
				if (positions != null)
				{
					// The list holds exactly one position when non-null, so FirstOrDefault just
					// takes it.
					var position = positions.FirstOrDefault();
					signs.Add(ToSign(action, position));
				}
			}

			// Tasks and OutboxTasks are returned alongside the signs so tap handling can search
			// the same filtered sets.
			return new TaskSignResult
			{
				Signs = signs,
				Tasks = tasks,
				OutboxTasks = outboxItems
			};
		}

		/// <summary>
		/// Checklist variant: it needs at least one type ID in the filter, applies the filter to
		/// outbox actions too, and hides synced checklists that are in the outbox either directly
		/// or as the planned template of a pending checklist. The rooms and zones parameters are
		/// not read here.
		/// </summary>
		public static ChecklistSignResult GetSigns(ChecklistFilter filter, List<ChecklistCompactItem> allChecklists, BimSelection selection, bool includeOutbox, List<RoomDrawingPolygon> rooms, List<ZoneDrawingPolygon> zones)
		{
			if (filter == null || !(filter.TypeIDs?.Any() == true))
			{
				return null;
			}

			var signs = new List<RegistrationSign>();
			var outboxItems = includeOutbox ? Outbox<ChecklistAction>.Instance.GetProjectActions().ToList() : new List<ChecklistAction>();
			var checklists = allChecklists?.Where(checklist => filter.IncludeItem(checklist) && IncludeOnDrawing(selection, checklist) && !InOutbox(checklist, outboxItems)).ToList();
			//checklists are updated when processing outbox. Do not remove from outbox and sync.
			outboxItems = outboxItems.Where(action => filter.IncludeItem(action) && IncludeOnDrawing(selection, action)).ToList();

			foreach (var checklist in checklists ?? new List<ChecklistCompactItem>())
			{
				// One sign per resolvable location, so a checklist with three placed locations
				// draws three signs.
				GetMapPositions(selection, checklist)?.ForEach(p =>
				{
					signs.Add(ToSign(checklist, p));
				});
			}

			foreach (var action in outboxItems)
			{
				var positions = GetMapPositions(selection, action);
				if (positions != null)
				{
					var position = positions.FirstOrDefault();
					signs.Add(ToSign(action, position));
				}
			}

			return new ChecklistSignResult
			{
				Checklists = checklists,
				OutboxChecklists = outboxItems,
				Signs = signs
			};
		}

		/// <summary>
		/// Control plan variant of the checklist flow; it needs at least one item ID in the filter
		/// and uses the control plan outbox.
		/// </summary>
		public static ControlPlanRegistrationSignResult GetSigns(ControlPlanRegistrationFilter filter, List<ChecklistCompactItem> allItems, BimSelection selection, bool includeOutbox)
		{
			if (filter == null || !(filter.ItemIDs?.Any() == true))
			{
				return null;
			}

			var signs = new List<RegistrationSign>();
			var outboxItems = includeOutbox ? Outbox<ControlPlanRegistrationAction>.Instance.GetProjectActions().ToList() : new List<ControlPlanRegistrationAction>();

			var checklists = allItems?.Where(item => filter.IncludeItem(item) && IncludeOnDrawing(selection, item) && !InOutbox(item, outboxItems)).ToList();

			//checklists are updated when processing outbox. Do not remove from outbox and sync.
			outboxItems = outboxItems.Where(action => filter.IncludeItem(action) && IncludeOnDrawing(selection, action)).ToList();

			foreach (var checklist in checklists ?? new List<ChecklistCompactItem>())
			{
				GetMapPositions(selection, checklist)?.ForEach(p =>
				{
					signs.Add(ToSign(checklist, p));
				});
			}

			foreach (var action in outboxItems)
			{
				var positions = GetMapPositions(selection, action);
				if (positions != null)
				{
					var position = positions.FirstOrDefault();
					signs.Add(ToSign(action, position));
				}
			}

			return new ControlPlanRegistrationSignResult
			{
				Registrations = checklists,
				OutboxRegistrations = outboxItems,
				Signs = signs
			};
		}

		/// <summary>
		/// Capture variant. There is no null or empty filter check, so filter must be non-null. A
		/// null allItems becomes an empty list, so CaptureItems in the result is never null.
		/// </summary>
		public static CaptureSignResult GetSigns(CaptureFilter filter, List<APP_CaptureCompactItem> allItems, BimSelection selection, bool includeOutbox)
		{
			var signs = new List<RegistrationSign>();
			var outboxItems = includeOutbox ? Outbox<CaptureAction>.Instance.GetProjectActions().ToList() : new List<CaptureAction>();

			// Captures are matched to outbox actions by ObjectID against the capture's ID.
			var captureItems = allItems?.Where(item => filter.IncludeItem(item) && IncludeOnDrawing(selection, item) && outboxItems.All(x => x.ObjectID != item.ID)).ToList();

			//tasks are updated when processing outbox. Do not remove from outbox and sync.
			outboxItems = outboxItems.Where(action => filter.IncludeItem(action) && IncludeOnDrawing(selection, action)).ToList();

			if (captureItems == null)
			{
				captureItems = new List<APP_CaptureCompactItem>();
			}

			foreach (var item in captureItems)
			{
				var positions = GetMapPositions(selection, item);

				positions?.ForEach(p =>
				{
					signs.Add(ToSign(item, p));
				});
			}

			foreach (var action in outboxItems)
			{

				var positions = GetMapPositions(selection, action);
				if (positions != null)
				{
					var position = positions.FirstOrDefault();
					signs.Add(ToSign(action, position));
				}
			}

			return new CaptureSignResult
			{
				CaptureItems = captureItems,
				OutboxCaptureItems = outboxItems,
				Signs = signs
			};
		}

		private static RegistrationSign ToSign(ChecklistCompactItem checklist, Double2 position)
		{
			//android needs alpha
			uint color = checklist.StatusColor;
			// Sets the top byte to 0xFF so the color is fully opaque; for example 0x00FF8800
			// becomes 0xFFFF8800, and colors that already have alpha keep their RGB unchanged.
			color |= 0xFF000000;
			string text = GetSignText(checklist);

			return new RegistrationSign { Text = text, Color = color, Position = position };
		}

		/// <summary>
		/// Combines several checklists into one sign whose label joins their titles with " · " and
		/// whose color comes from ChecklistUtilities for the whole group.
		/// </summary>
		private static RegistrationSign ToSign(List<ChecklistCompactItem> checklists, Double2 position)
		{
			//android needs alpha
			var text = CalbedexUtil.Join(" · ", checklists.Select(c => c.Title));
			var color = ChecklistUtilities.GetLinkedChecklistsColor(checklists);
			color |= 0xFF000000;

			return new RegistrationSign { Text = text, Color = color, Position = position };
		}

		/// <summary>
		/// Every pending outbox action uses the shared unsent color, whatever the status of the
		/// item it edits.
		/// </summary>
		private static RegistrationSign ToSign(ChecklistAction action, Double2 position)
		{
			uint color = FieldUtilities.UnsentColor;
			color |= 0xFF000000;
			string text = GetSignText(action);

			return new RegistrationSign { Text = text, Color = color, Position = position };
		}

		private static RegistrationSign ToSign(ControlPlanRegistrationAction action, Double2 position)
		{
			uint color = FieldUtilities.UnsentColor;
			color |= 0xFF000000;
			string text = GetSignText(action);

			return new RegistrationSign { Text = text, Color = color, Position = position };
		}

		private static RegistrationSign ToSign(TaskCompactItem task, Double2 position)
		{
			//android needs alpha
			uint color = task.StatusColor;
			color |= 0xFF000000;
			string text = GetSignText(task);

			return new RegistrationSign { Text = text, Color = color, Position = position };
		}

		private static RegistrationSign ToSign(APP_Draft draft, Double2 position)
		{
			// Drafts get their own color so they are told apart from both synced and unsent
			// registrations.
			uint color = FieldUtilities.DraftColor;
			color |= 0xFF000000;
			string text = GetSignText(draft);

			return new RegistrationSign { Text = text, Color = color, Position = position };
		}

		private static RegistrationSign ToSign(TaskAction action, Double2 position)
		{
			uint color = FieldUtilities.UnsentColor;
			color |= 0xFF000000;
			string text = GetSignText(action);

			return new RegistrationSign { Text = text, Color = color, Position = position };
		}

		private static RegistrationSign ToSign(APP_CaptureCompactItem item, Double2 position)
		{
			//android needs alpha
			uint color = FieldUtilities.CaptureSignColor;
			color |= 0xFF000000;
			string text = GetSignText(item);

			return new RegistrationSign { Text = text, Color = color, Position = position };
		}

		private static RegistrationSign ToSign(CaptureAction action, Double2 position)
		{
			uint color = FieldUtilities.UnsentColor;
			color |= 0xFF000000;
			string text = GetSignText(action);

			return new RegistrationSign { Text = text, Color = color, Position = position };
		}

		/// <summary>
		/// Picks the sign label by runtime type. Outbox actions with ObjectID 0 are new items not
		/// yet created on the server and get a localized "new" suffix. Drafts and captures without
		/// a name fall back to a localized "untitled". Drawing links have no label, which makes the
		/// distance check treat them as points. Any other type throws, so each new registration
		/// type must get a case here.
		/// </summary>
		public static string GetSignText(object compactItemOrAction)
		{
			switch (compactItemOrAction)
			{
				case TaskCompactItem task:
					return task.IdentificationField;
				case TaskAction action:
					// The pattern variable text is declared in this case and reused by the later
					// action cases, which share the switch's scope.
					var text = action.IdentificationField;
					if (action.ObjectID == 0)
					{
						text = $"{text} ({L.T("new")})";
					}
					return text;
				case ChecklistCompactItem checklist:
					return checklist.Title;
				case ChecklistAction action:
					text = action.IdentificationField;
					if (action.ObjectID == 0)
					{
						text = $"{text} ({L.T("new")})";
					}
					return text;
				case APP_Draft draft:
					return !string.IsNullOrEmpty(draft.Title) ? draft.Title : L.T("untitled");
				case ControlPlanRegistrationAction action:
					text = action.Name;
					if (action.ObjectID == 0)
					{
						text = $"{text} ({L.T("new")})";
					}
					return text;
				case APP_CaptureCompactItem item:
					return !string.IsNullOrEmpty(item.Name) ? item.Name : L.T("untitled");
				case CaptureAction action:
					// Capture actions keep their name inside Data, unlike the other action types.
					text = action.Data.Name;
					if (action.ObjectID == 0)
					{
						text = $"{text} ({L.T("new")})";
					}
					return text;
				case APP_DrawingLink _:
					return null;
				default:
					throw new ArgumentOutOfRangeException($"GetSignText must implement '{compactItemOrAction.GetType().Name}'");
			}
		}

		/// <summary>
		/// A checklist counts as in the outbox if an action edits it by ID, or if it is a planned
		/// checklist whose ID an action carries as PlannedID.
		/// </summary>
		private static bool InOutbox(ChecklistCompactItem item, List<ChecklistAction> outboxItems)
		{
			if (outboxItems.Any(action => action.ObjectID == item.ID))
			{
				return true;
			}
			//planned checklist is a template inserted into another checklist in the outbox
			if (item.Status == ChecklistStatusEnum.Planned && outboxItems.Any(action => action.PlannedID == item.ID))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same rule as the checklist overload, applied to control plan registration actions.
		/// </summary>
		private static bool InOutbox(ChecklistCompactItem item, List<ControlPlanRegistrationAction> outboxItems)
		{
			if (outboxItems.Any(action => action.ObjectID == item.ID))
			{
				return true;
			}
			//planned checklist is a template inserted into another checklist in the outbox
			if (item.Status == ChecklistStatusEnum.Planned && outboxItems.Any(action => action.PlannedID == item.ID))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Collects task and outbox task signs within tap range and merges them by distance,
		/// nearest first. Synced tasks become TaskDrawingCalloutItems, which get moreCommand, while
		/// outbox tasks become TaskOutboxDrawingCalloutItems.
		/// </summary>
		public static List<DrawingCalloutItem> GetNearestRegistrations(
			List<TaskCompactItem> tasks, List<TaskAction> outboxTasks, Double2 tapPosition, DrawingTileMapView tileMapView, BimSelection selection, Func<DrawingCalloutItem, ICommand> moreCommand)
		{
			// Synced tasks resolve through the single-position GetMapPosition overload for
			// TaskCompactItem; outbox actions use the generic action overload.
			var nearestTaskCompactItems = GetNearestRegistrationsAndDistances(tasks, tapPosition, tileMapView, selection, GetMapPosition);
			var nearestTaskActions = GetNearestRegistrationsAndDistances(outboxTasks, tapPosition, tileMapView, selection);

			var submissionCalloutItems = nearestTaskCompactItems.Select(t => (t.Item1, (DrawingCalloutItem) new TaskDrawingCalloutItem(t.Item2, moreCommand)));
			var actionCalloutItems = nearestTaskActions.Select(t => (t.Item1, (DrawingCalloutItem) new TaskOutboxDrawingCalloutItem(t.Item2)));

			// OrderBy is stable, so at equal distances synced items stay ahead of outbox actions.
			return submissionCalloutItems.Concat(actionCalloutItems).OrderBy(t => t.Item1).Select(t => t.Item2).ToList();
		}

		/// <summary>
		/// Checklists and their outbox actions both become ChecklistDrawingCalloutItems, merged by
		/// distance.
		/// </summary>
		public static List<DrawingCalloutItem> GetNearestRegistrations(
			List<ChecklistCompactItem> checklists, List<ChecklistAction> outboxChecklists, Double2 tapPosition, DrawingTileMapView tileMapView, BimSelection selection)
		{
			var nearestChecklistCompactItems = GetNearestRegistrationsAndDistances(checklists, tapPosition, tileMapView, selection, GetMapPositions);
			var nearestChecklistActions = GetNearestRegistrationsAndDistances(outboxChecklists, tapPosition, tileMapView, selection);

			var checklistCalloutItems = nearestChecklistCompactItems.Select(t => (t.Item1, (DrawingCalloutItem) new ChecklistDrawingCalloutItem(t.Item2)));
			var actionCalloutItems = nearestChecklistActions.Select(t => (t.Item1, (DrawingCalloutItem) new ChecklistDrawingCalloutItem(t.Item2)));

			return checklistCalloutItems.Concat(actionCalloutItems).OrderBy(t => t.Item1).Select(t => t.Item2).ToList();
		}

		public static List<DrawingCalloutItem> GetNearestRegistrations(
			List<ChecklistCompactItem> checklists, List<ControlPlanRegistrationAction> outboxChecklists, Double2 tapPosition, DrawingTileMapView tileMapView, BimSelection selection)
		{
			var nearestChecklistCompactItems = GetNearestRegistrationsAndDistances(checklists, tapPosition, tileMapView, selection, GetMapPositions);
			var nearestChecklistActions = GetNearestRegistrationsAndDistances(outboxChecklists, tapPosition, tileMapView, selection);

			var checklistCalloutItems = nearestChecklistCompactItems.Select(t => (t.Item1, (DrawingCalloutItem) new ControlPlanRegistrationDrawingCalloutItem(t.Item2)));
			var actionCalloutItems = nearestChecklistActions.Select(t => (t.Item1, (DrawingCalloutItem)new ControlPlanRegistrationDrawingCalloutItem(t.Item2)));

			return checklistCalloutItems.Concat(actionCalloutItems).OrderBy(t => t.Item1).Select(t => t.Item2).ToList();

		}

		/// <summary>
		/// Drawing links have no label, so their hit test is always point distance.
		/// </summary>
		public static List<APP_DrawingLink> GetNearestRegistrations(
			List<APP_DrawingLink> drawingLinks, Double2 tapPosition, DrawingTileMapView tileMapView, BimSelection selection)
		{
			return GetNearestRegistrations(drawingLinks, tapPosition, tileMapView, selection, GetMapPositions);
		}

		/// <summary>
		/// Public entry for any outbox action type, resolving positions with the generic
		/// IFieldSyncAction overload.
		/// </summary>
		public static List<(double, T)> GetNearestRegistrationsAndDistances<T>(
			List<T> actions, Double2 tapPosition, DrawingTileMapView tileMapView, BimSelection selection) where T : IFieldSyncAction, new()
		{
			return GetNearestRegistrationsAndDistances(actions, tapPosition, tileMapView, selection, GetMapPositions);
		}

		public static List<APP_Draft> GetNearestRegistrations(
			List<APP_Draft> drafts, Double2 tapPosition, DrawingTileMapView tileMapView, BimSelection selection)
		{
			return GetNearestRegistrations(drafts, tapPosition, tileMapView, selection, GetMapPositions);
		}

		/// <summary>
		/// Capture variant; it collects into a typed list and sorts with List.Sort, which unlike
		/// OrderBy does not keep the original order for equal distances.
		/// </summary>
		public static List<DrawingCalloutItem> GetNearestRegistrations(
			List<APP_CaptureCompactItem> captureItems, List<CaptureAction> outboxCaptureItems, Double2 tapPosition, DrawingTileMapView tileMapView, BimSelection selection, Func<DrawingCalloutItem, ICommand> moreCommand)
		{
			var nearestChecklistCompactItems = GetNearestRegistrationsAndDistances(captureItems, tapPosition, tileMapView, selection, GetMapPositions);
			var nearestChecklistActions = GetNearestRegistrationsAndDistances(outboxCaptureItems, tapPosition, tileMapView, selection);

			var captureDrawingCalloutItems = nearestChecklistCompactItems.Select(t => (t.Item1, new CaptureDrawingCalloutItem(t.Item2, moreCommand)));
			var actionCalloutItems = nearestChecklistActions.Select(t => (t.Item1, new CaptureDrawingCalloutItem(t.Item2, moreCommand)));

			var calloutItems = new List<(double, CaptureDrawingCalloutItem)>();
			calloutItems.AddRange(captureDrawingCalloutItems);
			calloutItems.AddRange(actionCalloutItems);
			calloutItems.Sort((x, y) => x.Item1.CompareTo(y.Item1));
			return calloutItems.Select(t => (DrawingCalloutItem)t.Item2).ToList();
		}

		/// <summary>
		/// Core hit test. Each map position is converted to canvas space, scaled from tile pixels
		/// to logical points, and measured against the tap. Only hits closer than 30 logical points
		/// are kept, sorted nearest first. A registration with several positions in range appears
		/// once per position.
		/// </summary>
		private static List<(double, T)> GetNearestRegistrationsAndDistances<T>(
			List<T> list, Double2 tapPosition, DrawingTileMapView tileMapView, BimSelection selection,
			Func<BimSelection, T, List<Double2>> getMapPositions)
		{
			if (list == null)
			{
				return new List<(double, T)>();
			}

			var distanceToList = new List<(double, T)>();
			// For example, with a tile render pixel scale of 2, a canvas position of (400, 300)
			// becomes (200, 150) in logical points, the space the tap is in.
			double tilePointsToLogicalPoints = 1.0 / tileMapView.TileRenderPixelScale();
			foreach (var circle in list)
			{
				var mapPositions = getMapPositions(selection, circle);
				if (mapPositions == null)
				{
					continue;
				}

				var labelText = GetSignText(circle);
				foreach (Double2 m in mapPositions)
				{
					var mapPosition = tileMapView.MapToCanvasSpace(m);
					var canvasPosition = mapPosition * tilePointsToLogicalPoints;
					double distance = GetDistanceToRegistrationSign(tileMapView, tapPosition, canvasPosition, labelText);
					// 30 is the hit radius in logical points; signs whose distance stays at
					// double.MaxValue never pass it.
					if (distance < 30)
						distanceToList.Add((distance, circle));
				}
			}

			distanceToList.Sort((x, y) => x.Item1.CompareTo(y.Item1));
			return distanceToList;
		}

		/// <summary>
		/// Same search as above, dropping the distances.
		/// </summary>
		private static List<T> GetNearestRegistrations<T>(
			List<T> list, Double2 tapPosition, DrawingTileMapView tileMapView, BimSelection selection,
			Func<BimSelection, T, List<Double2>> getMapPositions)
		{
			return GetNearestRegistrationsAndDistances(list, tapPosition, tileMapView, selection, getMapPositions)
				.Select(x => x.Item2).ToList();
		}

		/// <summary>
		/// In Default text mode, or when there is no label, the distance is to the sign's anchor
		/// point. In Arrow mode it is to a horizontal segment centered on the anchor, roughly the
		/// label body, so a tap anywhere along the text counts. Any other mode, or missing signs,
		/// leaves double.MaxValue, so nothing is hit.
		/// </summary>
		private static double GetDistanceToRegistrationSign(DrawingTileMapView tileMapView, Double2 tapPosition, Double2 compactItemPosition, string signText)
		{
			double distance = double.MaxValue;
			if (tileMapView.signs?.DrawingMode == TextDrawingMode.Default || string.IsNullOrEmpty(signText))
			{
   			    distance = tapPosition.Dist(compactItemPosition);
			}
			else if (tileMapView.signs?.DrawingMode == TextDrawingMode.Arrow)
			{
				//vector from apex to tail of arrow. distance to tip is then the length of the text.
				BimServer.Rendering.BitmapFont.Int2 textSize = tileMapView.signs.GetSignTextSize(signText);
				// For a text size of (200, 40): lineLength 100, w = 40 * 0.65 / 2 = 13, h = (100 -
				// 13) / 2 = 43.5, so the segment runs from 43.5 left of the anchor to 43.5 right
				// of it.
				float lineLength = textSize.X * 0.5f;
				float w = textSize.Y * 0.65f / 2f;
				float h = (lineLength - w) / 2f;
				Double2 vector = new Double2(h, 0);
				Double2 tailBegin = compactItemPosition - vector;
				Double2 tailEnd = compactItemPosition + vector;
				distance = Tools2D.DistanceToLineSegment(tailBegin, tailEnd, tapPosition);
			}
			return distance;
		}

		/// <summary>
		/// Builds the header breadcrumb. Map mode shows "Map", and a missing or separate drawing
		/// asks to select a location. Otherwise it shows the building and level. For buildings
		/// whose construction type is NotDefined it shows the drawing name instead of the level
		/// when the selection is a drawing.
		/// </summary>
		public static FormattedString GetFormattedDrawingBreadCrumb(BimSelection selection)
		{
			if (selection != null && selection.LocationType == LocationType.Map)
			{
				return GetFormattedBreadCrumbLabel(L.T("Map"));
			}

			if (selection?.BimDrawing == null || selection?.IsSeparate == true)
			{
				return GetFormattedBreadCrumbLabel(L.T("Select location"));
			}

			string levelName = selection.Level?.Name;
			if (selection.Building?.ConstructionType == BIMProxy.BuildingConstructionTypeEnum.NotDefined)
			{
				if (selection.BimDrawing?.IsDrawing == true)
				{
					levelName = selection.BimDrawing?.Name;
				}
			}

			var deviceDimensions = DependencyServiceFactory.AppUtils.GetDeviceDimensions();

			//display whole hierarchy on ipads
			if (deviceDimensions.Width > deviceDimensions.Height || Device.Idiom == TargetIdiom.Tablet)
			{
				if (selection.DrawingHierarchyPath?.Count > 2)
				{
					return GetFormattedBreadCrumbLabel(selection.Building.Name, selection.DrawingHierarchyPath);
				}
				return GetFormattedBreadCrumbLabel(selection.Building.Name, levelName);
			}

			switch (Device.RuntimePlatform)
			{
				// Android shows a single label, the level or else the building, to fit the
				// narrower header.
				case Device.Android:
					return GetFormattedBreadCrumbLabel(levelName ?? selection.Building?.Name);
				default:
					return GetFormattedBreadCrumbLabel(selection.Building?.Name, levelName);
			}
		}

		/// <summary>
		/// Null labels are skipped. Each remaining label after the first is preceded by a small
		/// gray " ► " separator, so ("B", null, "L1") renders as "B ► L1".
		/// </summary>
		private static FormattedString GetFormattedBreadCrumbLabel(params string[] labels)
		{
			var breadcrumb = new FormattedString();
			var filteredLabels = labels.Where(x => x != null).ToList();
			bool space = true;
			foreach (string label in filteredLabels)
			{
				if (!space && filteredLabels.Count > 1)
				{
					breadcrumb.Spans.Add(new Span { Text = " ► ", FontFamily = "Arial", ForegroundColor = Color.FromHex("#C8C7CC"), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
				}

				breadcrumb.Spans.Add(new Span { Text = label, ForegroundColor = Color.Black, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) });
				space = false;
			}
			return breadcrumb;
		}

		/// <summary>
		/// A trailing Location item is left out, so the crumb ends at its parent; items must be
		/// non-null.
		/// </summary>
		private static FormattedString GetFormattedBreadCrumbLabel(string buildingName, List<DrawingHierarchyItem> items)
		{
			var labels = new List<string> { buildingName };
			if (items.LastOrDefault()?.Type == DrawingHierarchyTypeEnum.Location)
			{
				labels.AddRange(items.Take(items.Count - 1).Select(x => x.Label));
			}
			else
			{
				labels.AddRange(items.Select(x => x.Label));
			}
			return GetFormattedBreadCrumbLabel(labels.ToArray());
		}

		/// <summary>
		/// Tile folders are named by the MD5 hash of the drawing's cache path, sanitized for the
		/// file system, under the project's tile folder, so a new cache path gives a new folder.
		/// </summary>
		public static string GetLocalDrawingPath(Models.BimDrawing drawing)
		{
			var hashedName = DependencyServiceFactory.AppUtils.HashMD5(drawing.Geometry.CachePath);
			return Path.Combine(GetLocalTilePath(), hashedName.SanitizePath());
		}

		/// <summary>
		/// Same naming for a level, hashing the level's own cache path.
		/// </summary>
		public static string GetLocalDrawingPath(ViewLevel level)
		{
			var hashedName = DependencyServiceFactory.AppUtils.HashMD5(level.CachePath);
			return Path.Combine(GetLocalTilePath(), hashedName.SanitizePath());
		}

		/// <summary>
		/// A folder without MapProperties.xml counts as not downloaded.
		/// </summary>
		public static bool LocalDrawingExists(Models.BimDrawing drawing)
		{
			var localPath = GetLocalDrawingPath(drawing);
			return DependencyServiceFactory.FileSystem.DirectoryExists(localPath) && DependencyServiceFactory.FileSystem.FileExists(Path.Combine(localPath, DrawingUtilities.MAP_PROPERTIES));
		}

		/// <summary>
		/// Tiles live per project under the persistent cache, so switching project changes this
		/// path.
		/// </summary>
		public static string GetLocalTilePath()
		{
			var projectID = ProjectCache.Instance.ProjectID.ToString();
			return Path.Combine(DependencyServiceFactory.FileSystem.PersistentCacheFolderPath, projectID, "Tiles");
		}

		/// <summary>
		/// Returns the EPSG folder and the zip path inside it.
		/// </summary>
		public static (string Folder, string File) GetLocalEPSGPath()
		{
			var folder = Path.Combine(GetLocalTilePath(), "EPSG");
			var file = Path.Combine(folder, $"EPSG.zip");
			return (folder, file);
		}

		/// <summary>
		/// When there is no saved filter, or useSavedFilter is false, it builds a default of inbox,
		/// rejected, completed and ongoing folders and writes it back into settings, replacing any
		/// saved filter.
		/// </summary>
		public static TaskFilter GetDefaultTaskFilter(bool useSavedFilter = true)
		{
			var settings = ProjectCache.Instance.Settings;
			if (!useSavedFilter || settings.TaskFilter == null)
			{
				var taskFilter = new TaskFilter();
				taskFilter.AddFilter(Field.Service.FolderFilterKindEnum.Inbox);
				taskFilter.AddFilter(Field.Service.FolderFilterKindEnum.Rejected);
				taskFilter.AddFilter(Field.Service.FolderFilterKindEnum.Completed);
				taskFilter.AddFilter(Field.Service.FolderFilterKindEnum.Ongoing);
				settings.TaskFilter = taskFilter;
			}

			return settings.TaskFilter;
		}

		public static ChecklistFilter GetDefaultChecklistFilter(RegistrationMode mode)
		{
			var settings = ProjectCache.Instance.Settings; 
			return settings.GetChecklistFilter(mode);
		}

		public static ControlPlanRegistrationFilter GetDefaultControlPlanRegistrationFilter(ControlPlanTypeEnum planType)
		{
			var settings = ProjectCache.Instance.Settings;
			return settings.GetControlPlanRegistrationFilter(planType);
		}

		/// <summary>
		/// Creates the 360 image filter on first use and stores it in settings, so later calls
		/// return the same instance.
		/// </summary>
		public static CaptureFilter GetDefaultCapture360Filter()
		{
			var settings = ProjectCache.Instance.Settings;
			return settings.Capture360Filter ?? (settings.Capture360Filter = new CaptureFilter(CaptureTypeEnum.Image360));
		}

		/// <summary>
		/// Creates the photo album filter on first use and stores it in settings, like the 360
		/// filter.
		/// </summary>
		public static CaptureFilter GetDefaultCapturePhotoAlbumFilter()
		{
			var settings = ProjectCache.Instance.Settings;
			return settings.CapturePhotoAlbumFilter ?? (settings.CapturePhotoAlbumFilter = new CaptureFilter(CaptureTypeEnum.Photo));
		}

		/// <summary>
		/// Replaces the cache dictionary instead of clearing it, so a reader holding the old
		/// reference sees the old dictionary; this is the only way cached task counts are dropped.
		/// </summary>
		public static void SetTasksChanged()
		{
			lock (CountLocker)
			{
				DrawingHierarchyItemToTaskCount = new Dictionary<DrawingHierarchyItem, int>();
			}
		}

		/// <summary>
		/// Without a filter it counts each checklist by its first location. With a filter it counts
		/// filtered checklists by their Location property. A null sequence counts as 0.
		/// </summary>
		public static int GetCount(IEnumerable<ChecklistCompactItem> checklists, DrawingHierarchyItem item, ChecklistFilter filter = null)
		{
			if (filter == null)
			{
				return DrawingUtilities .GetCount(checklists?.Select(x => x.Locations?.FirstOrDefault()), item);
			}
			
			int count;

			count = checklists?.Count(t => filter.IncludeItem(t) && IncludeOnItem(t.Location, item)) ?? 0;

			return count;
		}

		public static int GetCount(IEnumerable<APP_CaptureCompactItem> captureItems, DrawingHierarchyItem item)
		{
			return GetCount(captureItems?.Select(x => x.Location), item);
		}

		/// <summary>
		/// Counts locations that IncludeOnItem places on the item or, for grouping nodes, on any
		/// descendant.
		/// </summary>
		public static int GetCount(IEnumerable<LocationCompactItem> locations, DrawingHierarchyItem item)
		{
			return locations?.Count(l => IncludeOnItem(l, item)) ?? 0;
		}

		/// <summary>
		/// Cached per item: the lookup and the store each take the lock, but the counting runs
		/// outside it, so two threads may both compute and the later store wins. A null filter
		/// gives 0 and is not cached.
		/// </summary>
		public static int GetCount(IEnumerable<TaskCompactItem> tasks, DrawingHierarchyItem item, TaskFilter filter)
		{

			if (filter == null)
			{
				return 0;
			}

			lock (CountLocker)
			{
				if (DrawingHierarchyItemToTaskCount.TryGetValue(item, out int existingCount))
				{
					return existingCount;
				}
			}

			int count = tasks?.Count(t => filter.IncludeItem(t) && IncludeOnItem(t.Location, item)) ?? 0;

			lock (CountLocker)
			{
				DrawingHierarchyItemToTaskCount[item] = count;
			}

			return count;
		}

		/// <summary>
		/// Resolves membership for a hierarchy node. The project level shows map registrations
		/// only. A node with a drawing or level uses IncludeOnDrawing, passing includeLevel only
		/// for Level nodes. Any other node checks its children depth-first and stops at the first
		/// match.
		/// </summary>
		private static bool IncludeOnItem(LocationCompactItem location, DrawingHierarchyItem item)
		{
			if (location == null)
			{
				return false;
			}

			if (item.Type == DrawingHierarchyTypeEnum.ProjectLevel)
			{
				return IncludeOnMap(item, location);
			}

			if (item.Drawing != null || !string.IsNullOrEmpty(item.LevelExternalID))
			{
				return IncludeOnDrawing(item, location, item.Type == DrawingHierarchyTypeEnum.Level);
			}

			foreach (var child in item.Children ?? new List<DrawingHierarchyItem>())
			{
				if (IncludeOnItem(location, child))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Opens the page for a tapped callout and reports whether a tap was handled. Synced tasks
		/// open at once. Edit or availability checks that fail show an alert and still count as
		/// handled. Other types build a page that is pushed modally on the main thread. Returns
		/// false only when no page could be built, such as an outbox action that no longer exists.
		/// </summary>
		public static bool NavigateFromCalloutItem(Page opener, DrawingCalloutItem item, Mode mode)
		{
			var taskItem = item as TaskDrawingCalloutItem;
			var taskOutboxItem = item as TaskOutboxDrawingCalloutItem;
			var draftItem = item as DraftDrawingCalloutItem;
			var checklistItem = item as ChecklistDrawingCalloutItem;
			var controlPlanItem = item as ControlPlanRegistrationDrawingCalloutItem;
			var zoneItem = item as ZoneDrawingCalloutItem;
			var roomItem = item as RoomDrawingCalloutItem;
			var captureItem = item as CaptureDrawingCalloutItem;


			var navigation = opener.Navigation;
			bool handled = true;
			Page page = null;
			if (taskItem != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					TaskUtilities.ShowTask(opener, taskItem.Task);
				});

				return handled;
			}
			if (taskOutboxItem != null)
			{
				// Outbox callouts carry a Guid, and the action is looked up again at tap time,
				// since it may have been sent or removed since the sign was drawn.
				var action = Outbox<TaskAction>.Instance.GetAction(taskOutboxItem.Guid);
				if (action != null)
				{
					page = new ComposeTaskPage(action.Data, associatedAction: action, recovered: false);
				}
			}
			else if (draftItem != null)
			{
				var (isEditMode, title, message) = TaskUtilities.CanEdit(draftItem.TypeID);
				if (!isEditMode)
				{
					opener.DisplayAlert(title, message, L.T("OK"));
					return handled;
				}
				else
				{
					page = new ComposeTaskPage(draftItem.Draft);
				}
			}
			else if (checklistItem != null)
			{
				var (_, isAvailable, title, message) = ChecklistUtilities.IsChecklistTemplateAvailable(checklistItem.TypeID);
				if (!isAvailable)
				{
					opener.DisplayAlert(title, message, L.T("OK"));
					return handled;
				}

				if (checklistItem.IsOutboxItem)
				{
					var action = Outbox<ChecklistAction>.Instance.GetAction(checklistItem.Guid);
					if (action != null)
					{
						page = ChecklistUtilities.GetComposeChecklistPage(action.Data, action.TypeID, null, recovered: false, plannedID: action.PlannedID);
					}
				}
				else if (checklistItem.IsPlanned)
				{
					var location = checklistItem.Checklist.Locations?.FirstOrDefault();
					// A planned checklist is a template: tapping it starts a new checklist linked
					// through plannedID, after checking that one may be created at the template's
					// first location.
					var (checklist, canCreateOut, titleOut, messageOut, selection) = ChecklistUtilities.CanCreateNewPlannedChecklist(item.TypeID, location);
					if (!canCreateOut)
					{
						opener.DisplayAlert(titleOut, messageOut, L.T("OK"));
						return handled;
					}

					page = ChecklistUtilities.GetComposeChecklistPage(checklist, item.TypeID, selection, recovered: false, plannedID: checklistItem.ID);
				}
				else
				{
					page = ChecklistUtilities.GetChecklistPage(item.TypeID, item.ID, item.Text);
				}
			}
			else if (controlPlanItem != null)
			{
				var (canEdit, title, message) = ControlPlanUtilities.CanEditControlPlanRegistration(controlPlanItem.ControlPlanItemIDs);
				if (!canEdit)
				{
					opener.DisplayAlert(title, message, L.T("OK"));
					return handled;
				}

				if (controlPlanItem.IsOutboxItem)
				{
					var action = Outbox<ControlPlanRegistrationAction>.Instance.GetAction(item.Guid);
					if (action != null)
					{
						page = new ComposeControlPlanRegistrationPage(action.Data, plannedID: action.PlannedID);
					}
				}
				else if (controlPlanItem.IsPlanned)
				{
					// Only the first control plan item ID is used to create the planned
					// registration; a null result ends the tap as handled with no page.
					var (registration, selection) = ControlPlanUtilities.CreateNewPlannedControlPlanRegistration(controlPlanItem.ControlPlanItemIDs.FirstOrDefault(), controlPlanItem.Location);
					if (registration == null)
					{
						return handled;
					}

					page = new ComposeControlPlanRegistrationPage(registration, plannedID: controlPlanItem.ID, selection: selection)
					{
						ReadOnlyLocation = true
					};
				}
				else
				{
					page = new ComposeControlPlanRegistrationPage(item.ID, item.Text);
				}
			}
			else if (zoneItem != null)
			{
				// Zone and room pages allow actions only when the drawing is not being used to
				// pick or view a location.
				page = new ZoneLandingPage(zoneItem.Zone.Name, mode != Mode.SelectLocation && mode != Mode.ViewLocation, false);
			}
			else if (roomItem != null)
			{
				page = new RoomLandingPage(roomItem.Selection.BuildingBaseID, roomItem.Selection.Room.ExternalID, roomItem.Selection.Room.DisplayName, mode != Mode.SelectLocation && mode != Mode.ViewLocation, false);
			}
			else if (captureItem != null)
			{
				if (captureItem.IsOutboxItem)
				{
					var action = Outbox<CaptureAction>.Instance.GetAction(captureItem.Guid);
					if (action != null)
					{
						page = new CaptureGalleryPage(action);
					}
				}
				else
				{
					page = new CaptureGalleryPage(captureItem.CompactItem, captureItem.CaptureType);
				}
			}
			if (page != null)
			{
				Device.BeginInvokeOnMainThread(() => navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page)));
			}
			else
			{
				handled = false;
			}

			return handled;
		}

		/// <summary>
		/// Flattens the hierarchy depth-first, each parent's drawing before its children's; null
		/// input gives null, and nodes without a drawing are skipped but their children are still
		/// visited.
		/// </summary>
		public static List<ViewDrawing> GetDrawings(List<DrawingHierarchyItem> drawingHierarchy)
		{
			if (drawingHierarchy == null)
			{
				return null;
			}

			var result = new List<ViewDrawing>();
			return GetDrawingsRecursively(drawingHierarchy, result);
		}

		private static List<ViewDrawing> GetDrawingsRecursively(List<DrawingHierarchyItem> items, List<ViewDrawing> result)
		{
			foreach (var item in items ?? new List<DrawingHierarchyItem>())
			{
				if (item.Drawing != null)
				{
					result.Add(item.Drawing);
				}
				GetDrawingsRecursively(item.Children, result);
			}

			return result;
		}

		/// <summary>
		/// Like GetDrawings, but a Level node without a drawing is also included, built from the
		/// cached building level, when that level is found and placed.
		/// </summary>
		public static List<Models.BimDrawing> GetBimDrawings(List<DrawingHierarchyItem> drawingHierarchy)
		{
			if (drawingHierarchy == null)
			{
				return null;
			}

			var result = new List<Models.BimDrawing>();
			return GetBimDrawingsRecursively(drawingHierarchy, result);
		}

		private static List<Models.BimDrawing> GetBimDrawingsRecursively(List<DrawingHierarchyItem> items, List<Models.BimDrawing> result)
		{
			foreach (var item in items ?? new List<DrawingHierarchyItem>())
			{
				if (item.Drawing != null)
				{
					result.Add(new Models.BimDrawing(item.Drawing));
				}
				else if (item.Type == DrawingHierarchyTypeEnum.Level)
				{
					var level = ProjectCache.Instance.Bim.GetBuildingData(item.BuildingBaseID)?.GetLevel(item.LevelExternalID);
					if (level != null && level.IsPlaced())
					{
						result.Add(new Models.BimDrawing(level));
					}
				}
				GetBimDrawingsRecursively(item.Children, result);
			}

			return result;
		}
		/// <summary>
		/// Treats a drawing as changed when the latest has a higher ID, a different cache path or
		/// scale, or any differing component of its drawing-to-site origin, U or V vector. A
		/// transform present on one side and missing on the other counts as changed, and two
		/// missing transforms count as equal. Both Geometry objects must be non-null.
		/// </summary>
		public static bool HasDrawingChanged(ViewDrawing currentDrawing, ViewDrawing latestDrawing)
		{
			return currentDrawing.ID < latestDrawing.ID ||
				currentDrawing.Geometry.CachePath != latestDrawing.Geometry.CachePath ||
				currentDrawing.Geometry.Drawing2Site?.Origin.X != latestDrawing.Geometry.Drawing2Site?.Origin.X ||
				currentDrawing.Geometry.Drawing2Site?.Origin.Y != latestDrawing.Geometry.Drawing2Site?.Origin.Y ||
				currentDrawing.Geometry.Drawing2Site?.Origin.Z != latestDrawing.Geometry.Drawing2Site?.Origin.Z ||
				currentDrawing.Geometry.Drawing2Site?.UVec.X != latestDrawing.Geometry.Drawing2Site?.UVec.X ||
				currentDrawing.Geometry.Drawing2Site?.UVec.Y != latestDrawing.Geometry.Drawing2Site?.UVec.Y ||
				currentDrawing.Geometry.Drawing2Site?.UVec.Z != latestDrawing.Geometry.Drawing2Site?.UVec.Z ||
				currentDrawing.Geometry.Drawing2Site?.VVec.X != latestDrawing.Geometry.Drawing2Site?.VVec.X ||
				currentDrawing.Geometry.Drawing2Site?.VVec.Y != latestDrawing.Geometry.Drawing2Site?.VVec.Y ||
				currentDrawing.Geometry.Drawing2Site?.VVec.Z != latestDrawing.Geometry.Drawing2Site?.VVec.Z ||
				currentDrawing.Scale != latestDrawing.Scale;
		}
	}
}
