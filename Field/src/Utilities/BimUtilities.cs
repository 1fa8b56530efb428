/*
 * Helpers that flatten a viewed BIM element into key/value pairs and decide whether the project
 * might still contain buildings.
 */
using System.Collections.Generic;
using System.Linq;
using BimServer.Shared.Lucene;
using Common.Caching;
using Common.DependencyServices;
using Field.Caching;
using Field.Models;
using Field.Service;

namespace Field.Utilities
{
    public class BimUtilities
    {
        /// <summary>
        /// Returns null when viewElement is null. Otherwise Properties come first, then
        /// NativesProperties, then a final Name entry, with duplicate keys kept.
        /// </summary>
        public static List<KeyValue> GetBimElementPropertiesFromViewElementUI(ViewElementUI viewElement)
        {
            var properties = viewElement?.Properties
                .Select(p => new KeyValue
                {
                    Key = p.Key,
                    Value = p.Value
                }).ToList();

            properties?.AddRange(viewElement.NativesProperties
                .Select(p => new KeyValue
                {
                    Key = p.Key,
                    Value = p.Value
                }));

            properties?.Add(new KeyValue
            {
                Key = "Name",
                Value = viewElement.Name
            });

            return properties;
        }

        /// <summary>
        /// Leans towards true: it returns false only when BIM data is loaded, the cache is not
        /// updating, the internet is available, and Buildings is null or empty.
        /// </summary>
        public static bool ProjectPotentiallyContainsBuildings()
        {
            return !ProjectCache.Instance.Bim.DataLoaded || ((ICache) ProjectCache.Instance.Bim).Updating ||
                   !DependencyServiceFactory.AppUtils.IsInternetAvailable() ||
                   ProjectCache.Instance.Bim.Buildings?.Any() == true;
        }
    }
}
