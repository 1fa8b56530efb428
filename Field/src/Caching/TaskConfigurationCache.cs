using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching;
using Field.Service;
using static Field.Services.WS;

namespace Field.Caching
{
	/// <summary>
	/// Caches one project's task configuration (templates, roles and their subordinates, work
	/// packages, quick fields, property definitions) and answers which task types and responsible
	/// roles the user may choose.
	/// </summary>
	class TaskConfigurationCache : AsyncProgramCacheBase
	{
		public int ProjectID { get; }

		public List<APP_TaskTemplate> Templates;
		public List<APP_Role> Roles;
		public List<APP_Subordinate> Subordinates;
		public List<APP_WorkPackage> WorkPackages;
		public List<ViewQuickField> QuickFields;
		public List<TaskTypePermissions> TaskTypePermissionsList;
		public List<ViewPropertyDefinition> PropertyDefinitions;
		public List<APP_RolePropertyDefinitions> RolePropertyDefinitionsRfi;

		/// <summary>
		/// Null until data has loaded, so callers can tell "not loaded" apart from "no template
		/// may be created".
		/// </summary>
		internal bool? CanCreateTasks => Templates == null ? (bool?)null : GetTaskTemplatesAllowed(false).Any();

		public TaskConfigurationCache(int projectID, ExtendedSQLiteConnection database) : base(database)
		{
			ProjectID = projectID;

			CreateTableLocked<TaskConfigEntry>();
		}

		protected override async Task LoadRemoteData()
		{
			var response = await FieldSlowCall.GetTaskConfigurationAsync();
			SetData(response.Value);
		}

		#region Templates
		/// <summary>
		/// Never null; empty before the cache has loaded.
		/// </summary>
		public List<APP_TaskTemplate> GetTemplates()
		{
			return Templates ?? new List<APP_TaskTemplate>();
		}

		/// <summary>
		/// Returns null both before the cache has loaded and when no template has this type ID.
		/// </summary>
		public APP_TaskTemplate GetTemplate(int typeID)
		{
			return Templates?.FirstOrDefault(template => template.TypeID == typeID);
		}

		/// <summary>
		/// The templates the user may create tasks of. A type without a permission entry may not
		/// be created, unless the server sent no permission list at all.
		/// </summary>
		public List<APP_TaskTemplate> GetTaskTemplatesAllowed(bool includeInactive = true)
		{
			return GetTemplates()
				.Where(template => includeInactive || template.IsActive)
				.Where(template => TaskTypePermissionsList == null || GetPermissions(template.TypeID)?.CanCreate == true)
				.ToList();
		}

		/// <summary>
		/// Allowed templates used in the given workflow; a null workflow gives all allowed
		/// templates.
		/// </summary>
		public List<APP_TaskTemplate> GetAllowedTemplatesForAttachedChecklist(int? workflowID)
		{
			return GetTaskTemplatesAllowed(false)
				.Where(template => !workflowID.HasValue || IsTypeInWorkflow(template.TypeID, workflowID.Value))
				.ToList();
		}

		/// <summary>
		/// Allowed templates in the workflow of the inspection plan the item belongs to.
		/// </summary>
		public List<APP_TaskTemplate> GetAllowedTemplatesForInspectionPlan(APP_ControlPlanItem item)
		{
			var plan = ProjectCache.Instance?.ControlPlanConfiguration?.GetControlPlanFromItemID(item.ID);
			return GetAllowedTemplatesForAttachedChecklist(plan?.DisciplineID);
		}

		/// <summary>
		/// The type's top level property definitions in their order. With a role, an RFI role
		/// that lists its properties keeps only those.
		/// </summary>
		public List<ViewPropertyDefinition> GetPropertyDefinitions(int typeID, int? roleID = null)
		{
			var definitions = (PropertyDefinitions ?? new List<ViewPropertyDefinition>())
				.Where(definition => !definition.IsDeleted && (definition.TypeID == null || definition.TypeID == typeID));

			var roleDefinitions = roleID.HasValue ? RolePropertyDefinitionsRfi?.FirstOrDefault(r => r.RoleID == roleID.Value) : null;
			if (roleDefinitions?.PropertyDefinitionMasterIDs != null)
				definitions = definitions.Where(definition => roleDefinitions.PropertyDefinitionMasterIDs.Contains(definition.MasterID));

			return definitions.OrderBy(definition => definition.Order).ToList();
		}
		#endregion

		#region Roles
		public APP_Role GetRole(int roleID)
		{
			return Roles?.FirstOrDefault(role => role.RoleID == roleID);
		}

		/// <summary>
		/// Null when the role or its root role is unknown.
		/// </summary>
		public APP_Role GetRootRoleForRole(int roleID)
		{
			var role = GetRole(roleID);
			return role == null ? null : GetRole(role.RootRoleID);
		}

		/// <summary>
		/// The roles that may be made responsible for a new task of this type: roles allowed to
		/// create tasks, in the type's workflows.
		/// </summary>
		public List<APP_Subordinate> GetSubordinatesAllowedToCreate(int taskTypeID)
		{
			return GetAllSubordinates()
				.Where(s => s.Role != null && s.Role.AllowCreateTask && IsRoleInTypeWorkflows(taskTypeID, s.Role))
				.ToList();
		}

		/// <summary>
		/// The subordinates of the given role in the type's workflows.
		/// </summary>
		public List<APP_Subordinate> GetSubordinates(int taskTypeID, int parentRoleID)
		{
			return GetSubordinatesWithParentRoleID(parentRoleID)
				.Where(s => IsRoleInTypeWorkflows(taskTypeID, s.Role))
				.ToList();
		}

		/// <summary>
		/// Subordinates under the same root role whose workflows the type is not used in.
		/// </summary>
		public List<APP_Subordinate> GetSubordinatesFromOtherWorkflows(int rootRoleID, int taskTypeID)
		{
			return GetAllSubordinates()
				.Where(s => s.Role != null && s.Role.RootRoleID == rootRoleID && !IsRoleInTypeWorkflows(taskTypeID, s.Role))
				.ToList();
		}

		public List<APP_Subordinate> GetSubordinatesWithParentRoleID(int parentRoleID)
		{
			return GetAllSubordinates()
				.Where(s => s.Role != null && s.Role.ParentID == parentRoleID)
				.ToList();
		}

		/// <summary>
		/// The roles above the given role, nearest first. Null when the role is unknown.
		/// </summary>
		public List<APP_Subordinate> GetSuperiors(int roleID)
		{
			var role = GetRole(roleID);
			if (role == null)
				return null;

			var result = new List<APP_Subordinate>();
			var visited = new HashSet<int> { role.RoleID };
			// A parent that points back into the chain ends the walk instead of looping.
			while ((role = GetRole(role.ParentID)) != null && visited.Add(role.RoleID))
			{
				result.Add(new APP_Subordinate { Role = role });
			}
			return result;
		}

		private List<APP_Subordinate> GetAllSubordinates()
		{
			return Subordinates ?? new List<APP_Subordinate>();
		}

		private TaskTypePermissions GetPermissions(int taskTypeID)
		{
			return TaskTypePermissionsList?.FirstOrDefault(p => p.TypeID == taskTypeID);
		}

		/// <summary>
		/// A type without workflows listed is used in every workflow.
		/// </summary>
		private bool IsTypeInWorkflow(int taskTypeID, int workflowID)
		{
			var workflowIDs = GetPermissions(taskTypeID)?.WorkflowIDs;
			return workflowIDs == null || !workflowIDs.Any() || workflowIDs.Contains(workflowID);
		}

		private bool IsRoleInTypeWorkflows(int taskTypeID, APP_Role role)
		{
			if (role?.DisciplineID == null)
			{
				var workflowIDs = GetPermissions(taskTypeID)?.WorkflowIDs;
				return workflowIDs == null || !workflowIDs.Any();
			}
			return IsTypeInWorkflow(taskTypeID, role.DisciplineID.Value);
		}
		#endregion

		#region Cache
		private void SetData(APP_TaskConfiguration config)
		{
			// A loaded configuration always has a template list, so null keeps meaning "not loaded".
			Templates = config == null ? null : config.Templates ?? new List<APP_TaskTemplate>();
			Roles = config?.Roles;
			Subordinates = config?.Subordinates;
			WorkPackages = config?.WorkPackages;
			// Quick fields are added to locally before the server has them, so a loaded
			// configuration always has a list.
			QuickFields = config == null ? null : config.QuickFields ?? new List<ViewQuickField>();
			TaskTypePermissionsList = config?.TaskTypePermissionsList;
			PropertyDefinitions = config?.PropertyDefinitions;
			RolePropertyDefinitionsRfi = config?.RolePropertyDefinitionsRfi;
		}

		protected override Task SaveToCache()
		{
			return Database.ExecuteAsync((db) =>
			{
				// Only this project's row is replaced; rows cached for other projects stay.
				db.Table<TaskConfigEntry>().Delete(x => x.ProjectID == ProjectID);
				db.Insert(new TaskConfigEntry()
				{
					Data = new APP_TaskConfiguration()
					{
						Templates = Templates,
						Roles = Roles,
						Subordinates = Subordinates,
						WorkPackages = WorkPackages,
						QuickFields = QuickFields,
						TaskTypePermissionsList = TaskTypePermissionsList,
						PropertyDefinitions = PropertyDefinitions,
						RolePropertyDefinitionsRfi = RolePropertyDefinitionsRfi
					},
					ProjectID = ProjectID
				});
			});
		}

		protected override async Task<bool> LoadFromCache()
		{
			var entry = await Database.ExecuteAsync((db) =>
			{
				return db.Table<TaskConfigEntry>().FirstOrDefault(x => x.ProjectID == ProjectID);
			});

			if (entry?.Data == null)
				return false;

			SetData(entry.Data);
			return true;
		}

		public override void Reset()
		{
			base.Reset();
			SetData(null);
		}

		public override void Clear()
		{
			// Deletes the rows of every project, not just ProjectID.
			Database.Execute((db) => db.Table<TaskConfigEntry>().Delete(x => true));
			Reset();
		}
		#endregion
	}

	class TaskConfigEntry : CacheEntry<APP_TaskConfiguration>
	{
		public int ProjectID { get; set; }
	}
}
