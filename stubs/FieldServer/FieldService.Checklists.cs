// Stand-in server: checklists (forms). The project's checklist configuration, the folders with
// their counts and the lists computed from the stored checklists, single checklists with their
// answers, and committed checklists (new, changed, hold points moved on).
using System;
using System.Collections.Generic;
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		ResponseAPP_ChecklistConfiguration GetChecklistConfiguration(Request r)
		{
			lock (_store.ChecklistLock)
			{
				var seed = _store.Checklists;
				var typeIDs = Templates(r).Select(t => t.TypeID).ToList();
				// An item without description files has an empty list, as the app reads it (Prepare for offline collects them).
				foreach (var item in Templates(r).SelectMany(t => Flatten(t.Items ?? new List<APP_ChecklistTemplateItem>())))
					item.DescriptionFiles = item.DescriptionFiles ?? new List<RemoteDescriptionFile>();
				return new ResponseAPP_ChecklistConfiguration
				{
					Value = new APP_ChecklistConfiguration
					{
						Templates = Templates(r).Cast<APP_ChecklistTemplate>().ToList(),
						WorkDescriptions = seed.WorkDescriptions.ToList(),
						HoldPointRoles = seed.HoldPointRoles.Where(h => typeIDs.Contains(h.ChecklistTypeID)).ToList()
					}
				};
			}
		}

		/// <summary>
		/// The project's folder tree; a type's folder counts its checklists and the completed ones.
		/// </summary>
		ResponseListAPP_ChecklistFolder GetChecklistFolders(Request r)
		{
			lock (_store.ChecklistLock)
				return new ResponseListAPP_ChecklistFolder
				{
					Value = _store.Checklists.Folders.Where(f => f.ProjectID == r.Project.ID).Select(f => ToFolder(r, f)).ToList()
				};
		}

		ResponseListChecklistCompactItem GetChecklistCompactItems3(Request r)
		{
			var typeIDs = r.Arg<List<int>>("typeIDs") ?? new List<int>();
			lock (_store.ChecklistLock)
				return new ResponseListChecklistCompactItem
				{
					Value = ProjectChecklists(r).Where(c => typeIDs.Contains(c.TypeID)).Select(c => ToCompact(r, c))
						.Concat(_store.ControlPlanRegistrationRows(r.Project.ID, typeIDs)).ToList()
				};
		}

		ResponseViewChecklist GetChecklist(Request r)
		{
			var id = r.Arg<int>("checklistID");
			lock (_store.ChecklistLock)
			{
				var checklist = ProjectChecklists(r).FirstOrDefault(c => c.ID == id);
				if (checklist == null)
					return new ResponseViewChecklist { Result = RemoteResponseExecutionResultEnum.ServerError, Message = "Unknown checklist " + id };
				return new ResponseViewChecklist { Value = ToView(r, checklist) };
			}
		}

		ResponseListViewChecklist GetChecklists(Request r)
		{
			var ids = r.Arg<List<int>>("checklistIDs") ?? new List<int>();
			lock (_store.ChecklistLock)
				return new ResponseListViewChecklist { Value = ProjectChecklists(r).Where(c => ids.Contains(c.ID)).Select(c => ToView(r, c)).ToList() };
		}

		/// <summary>
		/// Stores a new checklist (ID 0; a second commit of the same Guid changes the first) or the
		/// changes to a stored one: its answers by key and instance, attachments whose bytes came
		/// through an upload slot or inline, the location, closing, and the hold point's step.
		/// </summary>
		RemoteResponse CommitChecklist4(Request r)
		{
			var post = r.Arg<PostChecklist>("checklist");
			var isHoldPoints = r.Arg<bool>("isHoldPointsChecklist");
			if (post == null)
				return Refused("No checklist");
			lock (_store.ChecklistLock)
			{
				var template = Templates(r).FirstOrDefault(t => t.ID == post.TemplateID);
				if (template == null)
					return Refused("Unknown template " + post.TemplateID);
				var all = _store.Checklists.Checklists;
				var checklist = post.ID != 0 ? all.FirstOrDefault(c => c.ID == post.ID && c.ProjectID == r.Project.ID)
					: all.FirstOrDefault(c => c.Guid != null && c.Guid == post.Guid && c.ProjectID == r.Project.ID);
				if (post.ID != 0 && checklist == null)
					return Refused("Unknown checklist " + post.ID);
				if (checklist == null)
				{
					if (!template.IsActive || !template.HasWriteChecklistAccess)
						return Refused("The checklist type can't be created");
					checklist = new StoredChecklist
					{
						ID = all.Select(c => c.ID).Concat(_store.RegistrationsOf(r.Project.ID).Select(x => x.ID)).DefaultIfEmpty(5000).Max() + 1, Guid = post.Guid ?? Guid.NewGuid().ToString(),
						ProjectID = r.Project.ID, TypeID = template.TypeID,
						Number = all.Where(c => c.TypeID == template.TypeID).Select(c => c.Number).DefaultIfEmpty(0).Max() + 1,
						CreatedBy = UserName(r.User), Created = DateTime.UtcNow,
						// A new hold point checklist starts at the hold point of the work package (role) it is sent to.
						HoldPointCurrentID = !template.IsHoldPointsChecklist ? null
							: _store.Checklists.HoldPointRoles.FirstOrDefault(h => h.ChecklistTypeID == template.TypeID && h.RoleID == post.HoldPointCurrentRoleID)?.HoldPointID
								?? template.HoldPoints?.FirstOrDefault()?.ID
					};
					all.Add(checklist);
				}
				var missing = (post.Items ?? new List<PostChecklistItem>()).FirstOrDefault(i => i.BinaryStoreGuid != null && !HasUpload(i.BinaryStoreGuid));
				if (missing != null)
					return Refused("Unknown upload slot " + missing.BinaryStoreGuid);
				checklist.TemplateID = template.ID;
				checklist.Planned = false;
				checklist.CommitLogID = all.Select(c => c.CommitLogID).DefaultIfEmpty(0).Max() + 1;
				checklist.ModifiedBy = UserName(r.User);
				checklist.Modified = DateTime.UtcNow;
				if (!post.IgnoreLocation)
					checklist.Location = post.DeleteLocation ? null : post.Location ?? checklist.Location;
				MergeItems(checklist, post.Items ?? new List<PostChecklistItem>());
				if (isHoldPoints && template.IsHoldPointsChecklist)
					MoveHoldPoint(r, template, checklist, post);
				else if (!post.IgnoreClosed)
					checklist.Closed = post.Closed;
			}
			return new RemoteResponse();
		}

		/// <summary>
		/// The checklist as a one-page PDF: its number and type, then each answered item of the
		/// template with its answer; served at /reports/{key}/{name} like the task reports.
		/// </summary>
		ResponseString PrintChecklist(Request r)
		{
			var id = r.Arg<int>("checklistID");
			var lines = new List<string>();
			string name;
			lock (_store.ChecklistLock)
			{
				var checklist = ProjectChecklists(r).FirstOrDefault(c => c.ID == id);
				if (checklist == null)
					return PrintRegistration(r, id);
				var view = ToView(r, checklist);
				var template = Templates(r).FirstOrDefault(t => t.ID == checklist.TemplateID);
				name = view.IdentificationField;
				lines.Add(view.IdentificationField + "  " + view.TypeName);
				lines.Add("");
				foreach (var item in template?.Items == null ? new List<APP_ChecklistTemplateItem>() : Flatten(template.Items))
				{
					var answer = view.ValueItems.FirstOrDefault(v => v.Key == item.Key && v.DataTypeEnum != ChecklistItemDataTypeEnum.Attachment);
					var value = answer?.DataTypeEnum == ChecklistItemDataTypeEnum.Signature ? answer.Comment
						: answer?.ListSelectionValues?.Count > 0 ? string.Join(", ", answer.ListSelectionValues.Select(v => v.Value)) : answer?.Value;
					if (!string.IsNullOrWhiteSpace(value))
						lines.Add(item.Name + ": " + value);
				}
			}
			return Report(lines, 10, name);
		}

		static RemoteResponse Refused(string message) =>
			new RemoteResponse { Result = RemoteResponseExecutionResultEnum.ServerError, Message = message };

		bool HasUpload(string slot)
		{
			lock (_store.TaskLock)
				return _store.UploadSlots.TryGetValue(slot, out var data) && data != null;
		}

		/// <summary>
		/// An answer replaces the stored one of the same key, kind and instance; attachments are kept
		/// by Guid, and one posted with its Value "deleted" marker or an empty body is removed.
		/// </summary>
		static void MergeItems(StoredChecklist checklist, List<PostChecklistItem> items)
		{
			foreach (var item in items)
			{
				var kind = (ChecklistItemDataTypeEnum)item.DataType;
				var stored = kind == ChecklistItemDataTypeEnum.Attachment
					? checklist.Items.FirstOrDefault(i => i.Guid == item.Guid)
					: checklist.Items.FirstOrDefault(i => i.Key == item.Key && i.DataType == item.DataType && (i.DynamicInstanceID ?? "") == (item.DynamicInstanceID ?? ""));
				if (stored != null)
					checklist.Items.Remove(stored);
				if (kind == ChecklistItemDataTypeEnum.Attachment && item.Data == null && item.BinaryStoreGuid == null && item.FileUploadID == null && stored == null)
					continue;
				if (item.IsDeletedDynamicInstance)
					continue;
				item.ID = stored?.ID ?? checklist.Items.Select(i => i.ID).DefaultIfEmpty(checklist.ID * 100).Max() + 1;
				if (kind == ChecklistItemDataTypeEnum.Attachment && item.Data == null && item.BinaryStoreGuid == null && stored != null)
				{
					item.BinaryStoreGuid = stored.BinaryStoreGuid;
					item.Data = stored.Data;
				}
				checklist.Items.Add(item);
			}
		}

		/// <summary>
		/// Forward moves to the next hold point, Return goes one back with its reason (required),
		/// Complete closes the checklist, Update keeps the step.
		/// </summary>
		static void MoveHoldPoint(Request r, SeedChecklistTemplate template, StoredChecklist checklist, PostChecklist post)
		{
			var points = template.HoldPoints ?? new List<APP_ChecklistHoldPoint>();
			var index = points.FindIndex(p => p.ID == checklist.HoldPointCurrentID);
			switch (post.HoldPointAction)
			{
				case HoldPointActionEnum.Forward:
					checklist.HoldPointCurrentID = points[Math.Min(index + 1, points.Count - 1)].ID;
					checklist.HoldPointReturnBy = checklist.HoldPointReturnDescription = null;
					break;
				case HoldPointActionEnum.Return:
					if (string.IsNullOrWhiteSpace(post.HoldPointReturnDescription))
						throw new CommandException("ServerError", "A returned hold point needs a message");
					checklist.HoldPointCurrentID = points[Math.Max(index - 1, 0)].ID;
					checklist.HoldPointReturnBy = UserName(r.User);
					checklist.HoldPointReturnDescription = post.HoldPointReturnDescription;
					break;
				case HoldPointActionEnum.Complete:
					checklist.Closed = true;
					break;
			}
		}

		List<SeedChecklistTemplate> Templates(Request r) =>
			_store.Checklists.Templates.Where(t => t.ProjectID == r.Project.ID).ToList();

		List<StoredChecklist> ProjectChecklists(Request r) =>
			_store.Checklists.Checklists.Where(c => c.ProjectID == r.Project.ID).ToList();

		static string UserName(SeedUser user) => user.FirstName + " " + user.LastName;

		APP_ChecklistFolder ToFolder(Request r, SeedChecklistFolder f)
		{
			if (f.TypeID != null)
			{
				var ofType = ProjectChecklists(r).Where(c => c.TypeID == f.TypeID && !c.Planned).ToList();
				var template = Templates(r).FirstOrDefault(t => t.TypeID == f.TypeID);
				return new APP_ChecklistFolder
				{
					Name = f.Name ?? template?.Name, ChecklistTypeID = f.TypeID, WorkflowID = template?.WorkflowID, Type = APP_ChecklistFolderTypeEnum.Checklist,
					Count = ofType.Count, Completed = ofType.Count(c => c.Closed)
				};
			}
			var children = f.Children.Select(c => ToFolder(r, c)).ToList();
			return new APP_ChecklistFolder
			{
				Name = f.Name, Type = APP_ChecklistFolderTypeEnum.Folder, Children = children,
				Count = children.Sum(c => c.Count), Completed = children.Sum(c => c.Completed)
			};
		}

		static ChecklistStatusEnum Status(StoredChecklist c) =>
			c.Planned ? ChecklistStatusEnum.Planned : c.Closed ? ChecklistStatusEnum.Completed : ChecklistStatusEnum.Started;

		string Identification(Request r, StoredChecklist c) =>
			(Templates(r).FirstOrDefault(t => t.TypeID == c.TypeID)?.Prefix ?? "C") + "-" + c.Number;

		/// <summary>
		/// The row of a list: its number, and the first header answer (or the location's zone) as detail.
		/// </summary>
		ChecklistCompactItem ToCompact(Request r, StoredChecklist c)
		{
			var template = Templates(r).FirstOrDefault(t => t.TypeID == c.TypeID);
			var headerKeys = template?.Items?.Where(i => i.Type == TemplateItemTypeEnum.Header).Select(i => i.Key).ToList() ?? new List<string>();
			var detail = c.Items.FirstOrDefault(i => headerKeys.Contains(i.Key) && !string.IsNullOrWhiteSpace(i.Value))?.Value ?? template?.Name;
			var status = Status(c);
			return new ChecklistCompactItem
			{
				ID = c.ID, TypeID = c.TypeID, Title = Identification(r, c), Detail = detail, Created = c.Created, Modified = c.Modified,
				ModifiedString = c.Modified.ToString("MM/dd/yyyy"), Status = status, Location = ToCompactLocation(c.Location),
				StatusColor = status == ChecklistStatusEnum.Completed ? 0xFF4CAF50u : status == ChecklistStatusEnum.Started ? 0xFFFF9800u : 0xFF9E9E9Eu
			};
		}

		ViewChecklist ToView(Request r, StoredChecklist c)
		{
			var template = Templates(r).FirstOrDefault(t => t.ID == c.TemplateID) ?? Templates(r).FirstOrDefault(t => t.TypeID == c.TypeID);
			var listItems = template?.Items == null ? new List<APP_ChecklistTemplateItem>() : Flatten(template.Items);
			var holdPoint = template?.HoldPoints?.FirstOrDefault(p => p.ID == c.HoldPointCurrentID);
			return new ViewChecklist
			{
				ID = c.ID, Guid = c.Guid, CommitLogID = c.CommitLogID, IdentificationField = Identification(r, c), TypeName = template?.Name,
				Closed = c.Closed, TemplateID = c.TemplateID, TypeID = c.TypeID, LocationLinkType = template?.LocationLinkType ?? LocationLinkTypeEnum.Position,
				ZoneLayerID = template?.ZoneLayerID, ZoneLayerIDForLatestTemplate = template?.ZoneLayerID,
				LogFirst = new ViewCommitLog { ID = c.CommitLogID, UserDisplayName = c.CreatedBy, DateTime = c.Created, DisplayDate = c.Created.ToString("MM/dd/yyyy HH:mm") },
				LogLast = new ViewCommitLog { ID = c.CommitLogID, UserDisplayName = c.ModifiedBy, DateTime = c.Modified, DisplayDate = c.Modified.ToString("MM/dd/yyyy HH:mm") },
				Tasks = ChecklistTasks(c),
				ValueItems = c.Items.Select(i => new ViewChecklistItem
				{
					ID = i.ID, CommitLogID = c.CommitLogID, DataType = i.DataType, DataTypeEnum = (ChecklistItemDataTypeEnum)i.DataType, Key = i.Key,
					Value = i.Value, PreviewValue = i.Value, Comment = i.Comment, Guid = i.Guid, CreationDate = c.Modified,
					CreationDisplayDate = c.Modified.ToString("MM/dd/yyyy"), FileName = i.Filename, DateValue = i.DateValue, DateTimeValue = i.DateTimeValue,
					DynamicInstanceID = i.DynamicInstanceID, SafetyCountValue = i.SafetyCountValue, FileUploadID = i.FileUploadID,
					ListSelectionValues = i.ListSelectionValues?.Select(key => new KeyValueShared
					{
						Key = key, Value = listItems.FirstOrDefault(t => t.Key == i.Key)?.ListItems?.FirstOrDefault(l => l.Key == key)?.Value ?? key
					}).ToList()
				}).ToList(),
				ViewHoldPointData = holdPoint == null ? null : new ViewChecklistHoldPointData
				{
					HoldPointCurrentID = holdPoint.ID, HoldPointCurrentName = holdPoint.Name,
					HoldPointCurrentRoleID = _store.Checklists.HoldPointRoles.FirstOrDefault(h => h.ChecklistTypeID == c.TypeID && h.HoldPointID == holdPoint.ID)?.RoleID,
					HoldPointReturnBy = c.HoldPointReturnBy, HoldPointReturnDescription = c.HoldPointReturnDescription
				}
			};
		}

		/// <summary>
		/// The tasks made from the checklist's items, each with its item's key and its state's colour.
		/// </summary>
		List<ViewChecklistTask> ChecklistTasks(StoredChecklist c)
		{
			var config = _store.TaskConfigurationOf(c.ProjectID);
			return _store.TasksOf(c.ProjectID).Where(t => t.ChecklistItemKey != null && (t.ChecklistID == c.ID || t.ChecklistGuid != null && t.ChecklistGuid == c.Guid))
				.Select(t => new ViewChecklistTask
				{
					TaskID = t.TaskID, ChecklistID = c.ID, Key = t.ChecklistItemKey, DynamicInstanceID = t.ChecklistItemInstanceID, Title = t.Title,
					IdentificationField = Identification(config.Templates.FirstOrDefault(x => x.TypeID == t.TypeID), t),
					FillColor = (int)(StateColors.TryGetValue(t.State, out var color) ? color : 0x757575), HasAttachments = t.Attachments.Count > 0
				}).ToList();
		}

		static List<APP_ChecklistTemplateItem> Flatten(List<APP_ChecklistTemplateItem> items) =>
			items.SelectMany(i => new[] { i }.Concat(Flatten(i.Children ?? new List<APP_ChecklistTemplateItem>()))).ToList();
	}
}
