// Stand-in server: the services of a task report. The print service (this same server) makes
// the report as a one-page PDF served at /reports/{key}/{name}; reminders to the task's people
// and requests for external input are recorded on the task's log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Field.Service;
using Microsoft.AspNetCore.Http;

namespace FieldServer
{
	public partial class FieldService
	{
		/// <summary>
		/// The print service is this server; the app adds the entry point's path.
		/// </summary>
		ResponseString GetPrintServiceAddress(Request r) => new ResponseString { Value = Server.DefaultUrl };

		ResponseString PrintPdfReport(Request r)
		{
			var task = _store.TasksOf(r.Project.ID).FirstOrDefault(t => t.TaskID == r.Arg<int>("taskID"));
			if (task == null)
				return new ResponseString { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Task not found" };
			var report = ToTask(r, task).Report;
			var lines = new List<string> { report.IdentificationField + "  " + report.Title, "" };
			lines.AddRange(report.ColumnA.Concat(report.ColumnB).Concat(report.CustomPropertiesColumnA).Select(p => p.Key + ": " + p.Value));
			lines.Add("");
			foreach (var entry in report.Entries)
			{
				lines.Add(entry.DateString + "  " + entry.Title);
				lines.AddRange(entry.Lines.Select(l => "    " + l.Value));
			}
			if (r.Arg<bool>("includeAttachments"))
			{
				lines.Add("");
				lines.Add("Attachments:");
				lines.AddRange(task.Attachments.Select(a => "    " + a.FileName + " (" + a.Size + " bytes)"));
			}
			return Report(lines, r.Arg<bool>("largeImages") ? 12 : 10, report.IdentificationField);
		}

		/// <summary>
		/// GET /reports/{key}/{name}: a report made by PrintPdfReport; the key is its ticket.
		/// </summary>
		public static IResult ReportDownload(Store store, HttpContext context)
		{
			byte[] data;
			lock (store.TaskLock)
				store.ReportPdfs.TryGetValue((string)context.Request.RouteValues["key"] ?? "", out data);
			return data == null ? Results.NotFound() : Results.Bytes(data, "application/pdf");
		}

		/// <summary>
		/// An address on this server at 127.0.0.1, as the app's debug build rewrites localhost when it
		/// downloads.
		/// </summary>
		static string DownloadUrl(string path) => Server.DefaultUrl.Replace("://localhost", "://127.0.0.1") + path;

		/// <summary>
		/// Keeps a one-page PDF of the lines as a report and answers its address, named name.pdf.
		/// </summary>
		ResponseString Report(List<string> lines, int fontSize, string name)
		{
			var key = Guid.NewGuid().ToString("N");
			lock (_store.TaskLock)
				_store.ReportPdfs[key] = OnePagePdf(lines, fontSize);
			return new ResponseString { Value = DownloadUrl("/reports/" + key + "/" + Uri.EscapeDataString(name + ".pdf")) };
		}

		/// <summary>
		/// A valid PDF of one A4 page with the lines in Helvetica, as many as fit.
		/// </summary>
		static byte[] OnePagePdf(List<string> lines, int fontSize)
		{
			var latin1 = Encoding.Latin1;
			var content = new StringBuilder();
			content.Append("BT /F1 " + fontSize + " Tf " + (fontSize + 4) + " TL 50 800 Td\n");
			foreach (var line in lines.Take(760 / (fontSize + 4)))
			{
				var text = new string(line.Select(c => c < 256 && c >= 32 ? c : '?').ToArray());
				content.Append("(" + text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n");
			}
			content.Append("ET\n");
			var stream = latin1.GetBytes(content.ToString());
			var objects = new[]
			{
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
				"<< /Length " + stream.Length + " >>\nstream\n" + latin1.GetString(stream) + "endstream",
			};
			var pdf = new StringBuilder("%PDF-1.4\n");
			var offsets = new List<int>();
			for (var i = 0; i < objects.Length; i++)
			{
				offsets.Add(latin1.GetByteCount(pdf.ToString()));
				pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
			}
			var xref = latin1.GetByteCount(pdf.ToString());
			pdf.Append("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
			foreach (var offset in offsets)
				pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
			pdf.Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
			return latin1.GetBytes(pdf.ToString());
		}

		/// <summary>
		/// Who may be reminded of a task: the project's users and the users on the task's roles,
		/// the sender left out.
		/// </summary>
		List<SeedUser> ReminderRecipients(Request r, StoredTask task)
		{
			var config = _store.TaskConfigurationOf(task.ProjectID);
			var roleUsers = new[] { config.Role(task.ResponsibleRoleID), task.CreatedForRoleID.HasValue ? config.Role(task.CreatedForRoleID.Value) : null }
				.Where(role => role != null).SelectMany(role => role.UserIDs).Append(task.CreatedByUserID);
			return _store.Users.Where(u => u.UserID != r.User.UserID && (u.Projects.Contains(task.ProjectID) || roleUsers.Contains(u.UserID)))
				.OrderBy(u => u.FirstName).ToList();
		}

		List<StoredTask> TasksByID(Request r, List<int> ids) =>
			_store.TasksOf(r.Project.ID).Where(t => ids != null && ids.Contains(t.TaskID)).ToList();

		ResponseViewTaskReminder GetViewTaskReminder(Request r)
		{
			var tasks = TasksByID(r, r.Arg<List<int>>("taskIDs"));
			if (!tasks.Any())
				return new ResponseViewTaskReminder { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Task not found" };
			var config = _store.TaskConfigurationOf(r.Project.ID);
			return new ResponseViewTaskReminder
			{
				Value = new ViewTaskReminder
				{
					TaskNames = tasks.Select(t => Identification(config.Templates.FirstOrDefault(x => x.TypeID == t.TypeID), t) + " " + t.Title).ToList(),
					Recipients = tasks.SelectMany(t => ReminderRecipients(r, t)).GroupBy(u => u.UserID).Select(g => g.First())
						.Select(u => new RecipientUser { SiteUserID = u.UserID, Name = u.FirstName + " " + u.LastName, Email = u.Email }).ToList(),
					FrontPageTemplateItems = _store.TaskFrontPageTemplates.Where(t => t.ProjectID == r.Project.ID)
						.Select(t => new FrontPageTemplateItem { ID = t.ID, Name = t.Name }).ToList(),
				}
			};
		}

		/// <summary>
		/// One front page for each task and recipient.
		/// </summary>
		ResponseListTaskNotificationTemplatePDF GetNotifyTaskUserAttachmentUrls(Request r)
		{
			var tasks = TasksByID(r, r.Arg<List<int>>("taskIDs"));
			var users = r.Arg<List<int>>("siteUserIDs") ?? new List<int>();
			if (!_store.TaskFrontPageTemplates.Any(t => t.ProjectID == r.Project.ID && t.ID == r.Arg<int>("frontPageTemplateID")))
				return new ResponseListTaskNotificationTemplatePDF { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Front page not found" };
			return new ResponseListTaskNotificationTemplatePDF { Value = tasks.SelectMany(t => users.Select(u => new TaskNotificationTemplatePDF())).ToList() };
		}

		RemoteResponse NotifyTaskUsers(Request r)
		{
			var tasks = TasksByID(r, r.Arg<List<int>>("taskIDs"));
			var ids = r.Arg<List<int>>("siteUserIDs") ?? new List<int>();
			if (!tasks.Any())
				return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Task not found" };
			if (!ids.Any())
				return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "No recipients" };
			var frontPage = r.Arg<bool>("useFrontPageTemplate")
				? _store.TaskFrontPageTemplates.FirstOrDefault(t => t.ProjectID == r.Project.ID && t.ID == r.Arg<int>("frontPageTemplateID")) : null;
			var message = r.Arg<string>("message");
			var now = DateTime.UtcNow;
			lock (_store.TaskLock)
			{
				foreach (var task in tasks)
				{
					var recipients = ReminderRecipients(r, task).Where(u => ids.Contains(u.UserID)).ToList();
					if (recipients.Count != ids.Distinct().Count())
						return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Unknown recipient" };
					if (!r.Arg<bool>("logToTask") && frontPage == null)
						continue;
					task.Log.Add(new StoredLogEntry
					{
						Title = "Reminder from " + r.User.FirstName + " " + r.User.LastName + " to " + string.Join(", ", recipients.Select(u => u.FirstName + " " + u.LastName)),
						Date = now,
						Text = frontPage != null ? "Front page: " + frontPage.Name : message,
					});
					task.Modified = now;
				}
			}
			return new RemoteResponse();
		}

		RemoteResponse RequestExternalInputForTask(Request r)
		{
			var task = _store.TasksOf(r.Project.ID).FirstOrDefault(t => t.TaskID == r.Arg<int>("taskID"));
			string email = r.Arg<string>("email")?.Trim(), name = r.Arg<string>("name")?.Trim(), company = r.Arg<string>("companyName")?.Trim(), message = r.Arg<string>("message");
			if (task == null)
				return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Task not found" };
			if (!Common.Utilities.CalbedexUtil.IsValidEmailAddress(email))
				return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Invalid e-mail address" };
			if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(company) || string.IsNullOrWhiteSpace(message))
				return new RemoteResponse { Result = RemoteResponseExecutionResultEnum.FlowFail, Message = "Required fields are not filled in" };
			var now = DateTime.UtcNow;
			lock (_store.TaskLock)
			{
				task.Log.Add(new StoredLogEntry
				{
					Title = "External input requested by " + r.User.FirstName + " " + r.User.LastName + " from " + name + " (" + company + ") <" + email + ">",
					Date = now,
					Text = message,
				});
				task.Modified = now;
			}
			return new RemoteResponse();
		}
	}
}
