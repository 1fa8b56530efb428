/*
 * Holds one project's checklist configuration (work descriptions, templates and hold-point roles)
 * and indexes the templates by ID and by type ID. LoadRemoteData and LoadFromCache both assign the
 * three lists and then rebuild both dictionaries, so lookups always match whichever source was
 * loaded last. SaveToCache keeps a single SQLite row per project by deleting this project's row
 * before inserting the current lists. Reset drops every list and index, so the synchronous lookups
 * return null until data is loaded again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching;
using Field.Service;
using static Field.Services.WS;
using Field.Utilities;
using Xamarin.Forms;

namespace Field.Caching
{
	class ChecklistConfigurationCache : AsyncProgramCacheBase
	{
		public int ProjectID { get; }

		public List<ViewWorkDescription> WorkDescriptions;
		public List<APP_ChecklistTemplate> Templates;
		public List<APP_ChecklistHoldPointRole> HoldPointRoles;

		private Dictionary<int, APP_ChecklistTemplate> TemplatesByID;
		private Dictionary<int, APP_ChecklistTemplate> TemplatesByTypeID;

		/// <summary>
		/// Null while Templates is unloaded, true if any template grants write access, and false
		/// for an empty or read-only list.
		/// </summary>
		internal bool? CanCreateChecklists => Templates?.Any(template => template.HasWriteChecklistAccess);


		public ChecklistConfigurationCache(int projectID, ExtendedSQLiteConnection database) : base(database)
		{
			ProjectID = projectID;

			CreateTableLocked<ChecklistConfigEntry>();
		}

		protected override async Task LoadRemoteData()
		{
			var response = await FieldSlowCall.GetChecklistConfigurationAsync();
			APP_ChecklistConfiguration config = response.Value;

			WorkDescriptions = config.WorkDescriptions;
			Templates = config.Templates;
			HoldPointRoles = config.HoldPointRoles;

			// Without this rebuild, GetTemplate and GetTemplateByTemplateID would still answer
			// from the previous data or return null.
			UpdateCacheDictionaries();
		}


		/// <summary>
		/// Awaits the base readiness check before the lookup, so a caller during startup gets
		/// loaded data rather than an early null.
		/// </summary>
		public async Task<APP_ChecklistTemplate> GetTemplateAsync(int typeID)
		{
			await IsCacheDataReady();
			return GetTemplate(typeID);
		}

		public async Task<APP_ChecklistTemplate> GetTemplateByTemplateIDAsync(int templateID)
		{
			await IsCacheDataReady();
			return GetTemplateByTemplateID(templateID);
		}

		/// <summary>
		/// Returns null both before any load and for an unknown type ID, so callers cannot tell
		/// these cases apart.
		/// </summary>
		public APP_ChecklistTemplate GetTemplate(int typeID)
		{
			if (TemplatesByTypeID == null)
				return null;

			if (!TemplatesByTypeID.TryGetValue(typeID, out APP_ChecklistTemplate template))
				return null;

			return template;
		}

		public APP_ChecklistTemplate GetTemplateByTemplateID(int templateID)
		{
			if (TemplatesByID == null)
				return null;

			if (!TemplatesByID.TryGetValue(templateID, out APP_ChecklistTemplate template))
				return null;

			return template;
		}

		protected override Task SaveToCache()
		{
			return Database.ExecuteAsync((db) =>
			{
				try
				{
					// Deleting first keeps one row per ProjectID; GetEntry reads only the first
					// match.
					db.Table<ChecklistConfigEntry>().Delete(x => x.ProjectID == ProjectID);
					db.Insert(new ChecklistConfigEntry()
					{
						Data = new APP_ChecklistConfiguration() {
							Templates = Templates,
							WorkDescriptions = WorkDescriptions,
							HoldPointRoles = HoldPointRoles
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

			WorkDescriptions = null;
			Templates = null;
			HoldPointRoles = null;

			TemplatesByID = null;
			TemplatesByTypeID = null;
		}

		public override void Clear()
		{
			// Deletes the rows of every project, not only this ProjectID.
			Database.Execute((db) => db.Table<ChecklistConfigEntry>().Delete(x => true));
			Reset();
		}

		protected override async Task<bool> LoadFromCache()
		{
			ChecklistConfigEntry entry = await GetEntry();

			if (entry != null)
			{
				try
				{
					Templates = entry.Data.Templates;
					WorkDescriptions = entry.Data.WorkDescriptions;
					HoldPointRoles = entry.Data.HoldPointRoles;

					// ToDictionary throws on a duplicate template ID or type ID; the catch then
					// returns false, although the lists have already been replaced.
					UpdateCacheDictionaries();

					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}

			return false;
		}

		private async Task<ChecklistConfigEntry> GetEntry()
		{
			return await Database.ExecuteAsync((db) =>
			{
				return db.Table<ChecklistConfigEntry>().FirstOrDefault(x => x.ProjectID == ProjectID);
			});
		}

		private void UpdateCacheDictionaries()
		{
			// Every template must have a unique ID and a unique TypeID, otherwise ToDictionary
			// throws.
			TemplatesByID = Templates.ToDictionary(template => template.ID, template => template);
			TemplatesByTypeID = Templates.ToDictionary(template => template.TypeID, template => template);
		}
	}

	class ChecklistConfigEntry : CacheEntry<APP_ChecklistConfiguration>
	{
		public int ProjectID { get; set; }
	}
}
