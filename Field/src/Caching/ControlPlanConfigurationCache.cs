/*
 * Caches one project's control plan tree (plans, then types, then groups, then items) in memory
 * and in a local SQLite table. The tree comes from the remote service or from the stored entry.
 * Each time, SetupDictionaries builds reverse lookups from an item up to its plan. Checklist-based
 * and item-based lookups walk the tree in order and return the first match. Item ID lookups go
 * through the dictionaries instead. Saving replaces the project's single row, while Clear wipes
 * the rows of every project before resetting memory.
 */
using Common.Utilities;
using Field.Service;
using static Field.Services.WS;
using Rg.Plugins.Popup.Extensions;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching;

namespace Field.Caching
{
    class ControlPlanConfigurationCache : AsyncProgramCacheBase
    {
        public int ProjectID { get; }
        /// <summary>
        /// Null until a remote or cached load succeeds and null again after Reset; the tree lookups
        /// return null or empty results in that state rather than throwing.
        /// </summary>
        public List<APP_ControlPlan> ControlPlans;

        /// <summary>
        /// The four maps are filled together by SetupDictionaries and chained by
        /// GetControlPlanFromItemID: item ID to item, item to group, group to type, type to plan.
        /// They are null before the first load and after Reset.
        /// </summary>
        private Dictionary<int, APP_ControlPlanItem> ItemIDToItemDictionary { get; set; }
        private Dictionary<APP_ControlPlanItem, APP_ControlPlanGroup> ItemToGroupDictionary { get; set; }
        private Dictionary<APP_ControlPlanGroup, APP_ControlPlanType> GroupToTypeDictionary { get; set; }
        private Dictionary<APP_ControlPlanType, APP_ControlPlan> TypeToPlanDictionary { get; set; }

        public ControlPlanConfigurationCache(int projectID, ExtendedSQLiteConnection database) : base(database)
        {
            Database = database;
            ProjectID = projectID;

            // Runs before any Database access in the save, load and clear methods below.
            CreateTableLocked<ControlPlanConfigEntry>();
        }

        protected override async Task LoadRemoteData()
        {
            ControlPlans = (await FieldSlowCall.GetControlPlanConfigurationAsync()).Value.ControlPlans;
            // Must follow the ControlPlans assignment, because the maps are derived from the tree
            // that was just fetched.
            SetupDictionaries();
        }

        public APP_ControlPlan GetControlPlan(int id)
        {
            return ControlPlans?.FirstOrDefault(plan => plan.ID == id);
        }

        public List<APP_ControlPlan> GetActiveControlPlans(ControlPlanTypeEnum type)
        {
            // A null tree yields a new empty list rather than null, so callers can enumerate the
            // result directly.
            return ControlPlans?.Where(plan => plan.PlanType == type && plan.IsActive).ToList() ?? new List<APP_ControlPlan>();
        }

        public APP_ControlPlanType GetControlPlanType(int controlPlanID, string type)
        {
            var plan = GetControlPlan(controlPlanID);
            // Matches the type by exact, case-sensitive Name. It returns null when either the plan
            // or the type is missing.
            return plan?.Types?.FirstOrDefault(t => t.Name == type);
        }

        /// <summary>
        /// Retrieves all the control plan information starting from a configured checklist type.
        /// </summary>
        /// <param name="checklistTypeID">The ID of the checklist type to retrieve control plan information for.</param>
        /// <returns>The control plan information matching the checklist type, with the control items that are linked to the checklist type.</returns>
        public (APP_ControlPlan plan, APP_ControlPlanType type, APP_ControlPlanGroup group, APP_ControlPlanItem item) GetControlPlanInformationFromChecklist(int checklistTypeID)
        {
            return GetControlPlanInformation(item => item.AttachedChecklistTypeID == checklistTypeID);
        }

        /// <summary>
        /// Get the parent control plan from a control plan item.
        /// </summary>
        /// <param name="controlPlanItemID">The ID of the control plan item to retrieve the parent plan from.</param>
        /// <returns>The control plan of the control plan item.</returns>
        public APP_ControlPlan GetControlPlanFromItemID(int controlPlanItemID)
        {
            // Each step must succeed for a plan to be returned. The maps must already be built,
            // because the dictionaries are dereferenced directly.
            if (ItemIDToItemDictionary.TryGetValue(controlPlanItemID, out var item) &&
                ItemToGroupDictionary.TryGetValue(item, out var group) &&
                GroupToTypeDictionary.TryGetValue(group, out var type) &&
                TypeToPlanDictionary.TryGetValue(type, out var plan))
            {
                return plan;
            }

            return null;
        }

        /// <summary>
        /// Retrieves a control plan item from an item ID
        /// </summary>
        /// <param name="controlPlanItemID">The ID of the control plan item to retrieve.</param>
        /// <returns>The individual item as configured for the project.</returns>
        public APP_ControlPlanItem GetControlPlanItemFromItemID(int controlPlanItemID)
        {
            if (ItemIDToItemDictionary.TryGetValue(controlPlanItemID, out var item))
            {
                return item;
            }
            return null;
        }

        /// <summary>
        /// Retrieve the control plan information from an item ID.
        /// </summary>
        /// <param name="controlPlanItemID">The ID of the control plan item to retrieve information from.</param>
        /// <returns>The parent control plan, type and group, and the configured item.</returns>
        public (APP_ControlPlan plan, APP_ControlPlanType type, APP_ControlPlanGroup group, APP_ControlPlanItem item) GetControlPlanInformationFromItem(int controlPlanItemID)
        {
            return GetControlPlanInformation(item => item.ID == controlPlanItemID);
        }

        public (APP_ControlPlan plan, APP_ControlPlanType type) GetControlPlanInformationFromItemIDs(List<int> controlPlanItemIDs)
        {
            // The predicate accepts any of the given IDs. The result is the plan and type of the
            // first matching item in tree order, not in list order: with IDs [7, 3], if item 3
            // sits in an earlier plan than item 7, item 3's plan is returned.
            var (plan, type, _, _) = GetControlPlanInformation(item => controlPlanItemIDs.Contains(item.ID));
            return (plan, type);
        }

        /// <summary>
        /// Walks plans, types, groups and items depth-first and stops at the first item the
        /// predicate accepts, so the tuple describes one consistent path. With no tree or no match,
        /// all four parts are null.
        /// </summary>
        private (APP_ControlPlan, APP_ControlPlanType, APP_ControlPlanGroup, APP_ControlPlanItem) GetControlPlanInformation(Func<APP_ControlPlanItem, bool> predicate)
        {
            if (ControlPlans == null) { return (null, null, null, null); }

            foreach (var plan in ControlPlans)
            {
                foreach (var type in plan.Types)
                {
                    foreach (var group in type.Groups)
                    {
                        foreach (var item in group.Items)
                        {
                            if (predicate(item))
                            {
                                return (plan, type, group, item);
                            }
                        }
                    }
                }
            }

            return (null, null, null, null);
        }

        protected override Task SaveToCache()
        {
            return Database.ExecuteAsync(db =>
            {
                try
                {
                    // Deleting before inserting keeps this write path at one row per project;
                    // GetEntry reads just the first row for the project.
                    db.Table<ControlPlanConfigEntry>().Delete(x => x.ProjectID == ProjectID);
                    db.Insert(new ControlPlanConfigEntry
                    {
                        Data = new ControlPlanConfigData
                        {
                            ControlPlans = ControlPlans
                        },
                        ProjectID = ProjectID
                    });
                }
                catch (Exception)
                {
                }
            });
        }

        public override void Reset()
        {
            base.Reset();

            ControlPlans = null;

            ItemIDToItemDictionary = null;
            ItemToGroupDictionary = null;
            GroupToTypeDictionary = null;
            TypeToPlanDictionary = null;
        }

        public override void Clear()
        {
            // The predicate is always true, so rows for all projects are removed, not just
            // ProjectID's.
            Database.Execute(db => db.Table<ControlPlanConfigEntry>().Delete(x => true));

            Reset();
        }

        protected override async Task<bool> LoadFromCache()
        {
            var entry = await GetEntry();

            if (entry != null)
            {
                try
                {
                    // If the stored tree has duplicate item IDs or repeated objects,
                    // Dictionary.Add throws inside SetupDictionaries. That exception lands in the
                    // catch below, so the method reports a miss even though ControlPlans has
                    // already been assigned.
                    ControlPlans = entry.Data.ControlPlans;
                    SetupDictionaries();
                    return true;
                }
                catch (Exception)
                {
                    
                }
            }

            return false;
        }

        private async Task<ControlPlanConfigEntry> GetEntry()
        {
            // Returns null when this project has no stored row.
            return await Database.ExecuteAsync(db => db.Table<ControlPlanConfigEntry>().FirstOrDefault(x => x.ProjectID == ProjectID));
        }

        private void SetupDictionaries()
        {
            // The maps are filled into locals and published only at the end. If an Add throws
            // partway through, the previously published maps remain in place.
            var itemTypeDictionary = new Dictionary<int, APP_ControlPlanItem>();
            var itemGroupDictionary = new Dictionary<APP_ControlPlanItem, APP_ControlPlanGroup>();
            var groupTypeDictionary = new Dictionary<APP_ControlPlanGroup, APP_ControlPlanType>();
            var typePlanDictionary = new Dictionary<APP_ControlPlanType, APP_ControlPlan>();

            foreach (var plan in ControlPlans)
            {
                foreach (var type in plan.Types)
                {
                    // Add throws on a duplicate key, so every type, group and item ID must appear
                    // once across the whole tree.
                    typePlanDictionary.Add(type, plan);

                    foreach (var group in type.Groups)
                    {
                        groupTypeDictionary.Add(group, type);

                        foreach (var item in group.Items)
                        {
                            itemTypeDictionary.Add(item.ID, item);
                            itemGroupDictionary.Add(item, group);
                        }
                    }
                }
            }

            ItemIDToItemDictionary = itemTypeDictionary;
            ItemToGroupDictionary = itemGroupDictionary;
            GroupToTypeDictionary = groupTypeDictionary;
            TypeToPlanDictionary = typePlanDictionary;
        }
    }

    /// <summary>
    /// Serialized payload stored as the Data of a ControlPlanConfigEntry row.
    /// </summary>
    class ControlPlanConfigData
    {
        public List<APP_ControlPlan> ControlPlans { get; set; }
    }

    class ControlPlanConfigEntry : CacheEntry<ControlPlanConfigData>
    {
        /// <summary>
        /// Key column used by the save, load and delete filters to keep projects apart.
        /// </summary>
        public int ProjectID { get; set; }
    }
}
