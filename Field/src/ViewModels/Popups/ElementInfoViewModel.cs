/*
 * Builds the grouped key/value lists that a popup shows for a selected 3D element, room or
 * drawing, or copies a ready list of APP_PropertyGroup. The first constructor picks a loader by
 * ElementInfoType. 3D elements come from a Lucene index searched on a worker thread, rooms from a
 * web-service call with success and error callbacks, and drawings are read synchronously from
 * ProjectCache. Each successful path ends in SetPropertyGroups, which publishes PropertyGroups,
 * sets NoData and raises InfoChanged only when some group holds a property. Element and room
 * properties pass through the project's whitelist settings.
 */
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Service;
using Field.Views.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;

namespace Field.ViewModels.Popups
{
    internal class ElementInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised only from SetPropertyGroups. For drawings and the list constructor it fires
        /// inside the constructor, before any handler can be attached, so PropertyGroups is already
        /// filled when construction returns.
        /// </summary>
        public event EventHandler InfoChanged;

        public List<PropertyGroup> PropertyGroups { get; private set; }

        public ElementInfoViewModel(ElementInfoType elementInfoType, Models.BimSelection selection, string elementsDirName)
        {
            switch (elementInfoType)
            {
                case ElementInfoType.Element3D:
                    Load3DElementProperties(selection, elementsDirName);
                    break;
                case ElementInfoType.Room:
                    LoadRoomProperties(selection);
                    break;
                case ElementInfoType.Drawing:
                    LoadDrawingProperties(selection);
                    break;
            }
        }

        public ElementInfoViewModel(List<APP_PropertyGroup> properties)
        {
            SetPropertyGroups(properties);
        }

        private void Load3DElementProperties(Models.BimSelection selection, string elementsDirName)
        {
            // Starts in the busy, no-data state; the search runs only when an index directory name
            // is given.
            NoData = true;
            IsBusy = true;
            if (elementsDirName != null)
            {
                // The index lookup runs off the UI thread, and its result is handed back through
                // Device.BeginInvokeOnMainThread because the handler updates bound properties.
                Task.Run(() =>
                {
                    List<BimServer.Shared.Lucene.ViewElementUI> properties = Common.Caching.LuceneElementBase.GetBimElementProperties(
                        elementsDirName, selection.ElementID, LuceneErrorHandler);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BimElementPropertiesSuccessHandler(properties);
                    });
                });
            }
        }

        private void LuceneErrorHandler(Exception e)
        {
            CalbedexUtil.ReportError(e);
        }

        private void BimElementPropertiesSuccessHandler(List<BimServer.Shared.Lucene.ViewElementUI> elements)
        {
            IsBusy = false;
            // A null or empty result shows the generic error text through ErrorHandler rather than
            // "No properties".
            if (elements == null || !elements.Any())
            {
                ErrorHandler(null, null);
                return;
            }
            BimServer.Shared.Lucene.ViewElementUI element = elements?.FirstOrDefault();

            // Three unnamed groups in fixed order (native properties, properties, references),
            // each filtered by the element whitelist.
            PropertyGroup nativePropertiesGroup = new PropertyGroup("",
                element?.NativesProperties?.Select(ToKeyValue).Where(InWhitelist));

            PropertyGroup propertiesGroup = new PropertyGroup("",
                element?.Properties?.Select(ToKeyValue).Where(InWhitelist));

            PropertyGroup referencesGroup = new PropertyGroup("",
                element?.References?.Select(ToKeyValue).Where(InWhitelist));

            SetPropertyGroups(new List<PropertyGroup>() { nativePropertiesGroup, propertiesGroup, referencesGroup });
        }

        /// <summary>
        /// Keeps every pair unless the configuration sets ShowAllElementProperties to false; then
        /// only keys in ElementProperties pass. A missing WhitelistedProperties or a null list
        /// still lets everything through. Example: with the flag false and the list ["Width"],
        /// "Width" is kept and "Height" dropped.
        /// </summary>
        private bool InWhitelist(KeyValuePair<string, string> kv)
        {
            List<string> list = ProjectCache.Instance.ProjectConfiguration.WhitelistedProperties?.ElementProperties;
            if (ProjectCache.Instance.ProjectConfiguration.WhitelistedProperties?.ShowAllElementProperties ?? true)
            {
                return true;
            }
            else
            {
                return list?.Contains(kv.Key) ?? true;
            }
        }

        private void LoadRoomProperties(Models.BimSelection selection)
        {
            NoData = true;
            IsBusy = true;
            // Without a connection the call is skipped and the error text is shown at once.
            if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                // Results arrive in RoomPropertiesSuccessHandler; ErrorHandler's
                // Exception/XElement signature matches this call's error callback.
                Services.WS.Bim.BeginRoomGet(selection.Building.ID, selection.Room?.ExternalID, ErrorHandler, RoomPropertiesSuccessHandler);
            }
            else
            {
                ErrorHandler(null, null);
            }
        }

        private void RoomPropertiesSuccessHandler(BIMProxy.ResponseRoom r)
        {
            IsBusy = false;
            // Only the first returned room is shown; an empty list gives null, then an empty group
            // list and the no-data state.
            List<PropertyGroup> propertyGroups = GetPropertyGroupsFromViewRoom(r.Rooms.FirstOrDefault());
            SetPropertyGroups(propertyGroups);
        }

        private List<PropertyGroup> GetPropertyGroupsFromViewRoom(BIMProxy.ViewRoom viewRoom)
        {
            List<PropertyGroup> propertyGroups = new List<PropertyGroup>();
            List<BIMProxy.ViewRoomParameter> parameters = viewRoom?.Parameters;
            // Ordinal sort on Name, so uppercase names come first, e.g. "Zone" before "area"; the
            // room's own list is sorted in place.
            parameters?.Sort((x, y) => { return String.CompareOrdinal(x.Name, y.Name); });

            if (viewRoom != null)
            {
                // Added only for a non-null room; Area uses culture-dependent ToString plus " m²",
                // so 12.5 becomes "12.5 m²" in an English culture.
                propertyGroups.Add(new PropertyGroup(L.T("Room information"), new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("Name", viewRoom.DisplayName),
                    new KeyValuePair<string, string>("Number", viewRoom.RoomNumber),
                    new KeyValuePair<string, string>("Area", viewRoom.Area.ToString() + " m²")
                }));
            }
            if (parameters != null)
            {
                propertyGroups.Add(new PropertyGroup(L.T("Parameters"), parameters.Where(InWhitelist).Select(ToKeyValue)));
            }

            return propertyGroups;
        }

        /// <summary>
        /// Same rule as the element overload, but using ShowAllRoomProperties and RoomProperties
        /// matched against the parameter Name.
        /// </summary>
        private bool InWhitelist(BIMProxy.ViewRoomParameter p)
        {
            List<string> list = ProjectCache.Instance.ProjectConfiguration.WhitelistedProperties?.RoomProperties;
            if (ProjectCache.Instance.ProjectConfiguration.WhitelistedProperties?.ShowAllRoomProperties ?? true)
            {
                return true;
            }
            else
            {
                return list?.Contains(p.Name) ?? true;
            }
        }

        private void LoadDrawingProperties(Models.BimSelection selection)
        {
            // Every lookup is null-propagated, so a missing building or drawing still yields a
            // group, just with fewer rows.
            Models.BuildingData buildingData = ProjectCache.Instance.Bim.GetBuildingData(selection.BuildingBaseID);
            BIMProxy.ViewDrawing drawing = buildingData?.GetDrawing(selection.DrawingExternalID);
            BIMProxy.ViewBuildingModel buildingModel = buildingData?.GetBuildingModel(drawing);
            BIMProxy.ViewBuilding building = buildingData?.Building;
            BIMProxy.ViewLevel level = buildingData?.GetLevel(drawing);

            DateTime? lastUpdated = buildingModel?.UploadedDate?.ToLocalTime();
            // Rows whose value is null, empty or whitespace are dropped, so this group can end up
            // empty and the popup then shows the no-data text.
            List<PropertyGroup> propertyGroups = new List<PropertyGroup>
            {
                new PropertyGroup(L.T("Drawing information"), new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>(L.T("Last updated"), lastUpdated == null ? null : CalbedexUtil.FormatDate(lastUpdated, true)),
                    new KeyValuePair<string, string>(L.T("Uploaded by"), buildingModel?.UploadedByUserEMail),
                    new KeyValuePair<string, string>(L.T("Filename"), buildingModel?.FileName),
                    new KeyValuePair<string, string>(L.T("Discipline"), drawing?.Discipline),
                    new KeyValuePair<string, string>(L.T("Subdiscipline"), drawing?.SubDiscipline),
                    new KeyValuePair<string, string>(L.T("Building"), building?.Name),
                    new KeyValuePair<string, string>(L.T("Level"), level?.Name),
                    new KeyValuePair<string, string>(L.T("Drawing"), drawing?.Name)
                }.Where(r => !String.IsNullOrWhiteSpace(r.Value))),
            };
            SetPropertyGroups(propertyGroups);
        }

        /// <summary>
        /// Converts each APP_PropertyGroup through PropertyGroup.From; a null list stays null and
        /// leads to the no-data state.
        /// </summary>
        private void SetPropertyGroups(List<APP_PropertyGroup> appPropertyGroups)
        {
            NoData = true;
            IsBusy = true;
            var propertyGroups = appPropertyGroups?.Select(apg => PropertyGroup.From(apg))?.ToList();
            SetPropertyGroups(propertyGroups);
        }

        /// <summary>
        /// hasData is true only if some group has at least one property. NoDataText is always reset
        /// to the no-properties text, which replaces any earlier error text.
        /// </summary>
        private void SetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            PropertyGroups = propertyGroups;
            bool hasData = PropertyGroups?.Any(p => p.Properties?.Any() ?? false) ?? false;

            NoData = !hasData;
            NoDataText = L.T("No properties");
            if (hasData)
            {
                InfoChanged?.Invoke(this, EventArgs.Empty);
            }
            SetStatusChanged();
        }

        /// <summary>
        /// Both arguments are ignored, so this method is also called with nulls for offline and
        /// empty results. NoData stays as the loader set it, which is true.
        /// </summary>
        private void ErrorHandler(Exception e, XElement xml)
        {
            IsBusy = false;
            NoDataText = CalbedexUtil.GetErrorText();
            SetStatusChanged();
        }

        private KeyValuePair<string, string> ToKeyValue(BimServer.Shared.Lucene.ViewElementUI.KeyValue property)
        {
            return new KeyValuePair<string, string>(property.Key, property.Value);
        }

        private KeyValuePair<string, string> ToKeyValue(BIMProxy.ViewRoomParameter property)
        {
            return new KeyValuePair<string, string>(property.Name, CalbedexUtil.Join(" ", property.Value, property.Unit));
        }

        /// <summary>
        /// The constructor materializes Properties with ToList, so a lazy filter passed in is
        /// evaluated once, at construction.
        /// </summary>
        public class PropertyGroup
        {
            public string Name { get; set; }
            public List<KeyValuePair<string, string>> Properties { get; set; }

            public PropertyGroup(string name, IEnumerable<KeyValuePair<string, string>> properties)
            {
                Name = name;
                Properties = properties.ToList();
            }

            public static PropertyGroup From(APP_PropertyGroup propertyGroup)
            {
                return new PropertyGroup(propertyGroup.Name,
                    propertyGroup.Properties.Select(akv => new KeyValuePair<string, string>(akv.Key, akv.Value)).ToList());
            }
        }
    }
}
