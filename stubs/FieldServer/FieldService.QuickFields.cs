// Stand-in server: the user's own task subjects (quick fields), saved, renamed and deleted through
// UpdateQuickField2 and listed again in the task configuration.
using System.Linq;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		/// <summary>
		/// ID 0 saves the title as a new quick field; a quick field's ID with a title renames it, without a
		/// title deletes it (none to delete is done already).
		/// </summary>
		RemoteResponse UpdateQuickField2(Request r)
		{
			var id = r.Arg<int>("id");
			var title = r.Arg<string>("title");
			lock (_store.TaskLock)
			{
				var own = _store.QuickFields.FirstOrDefault(q => q.ID == id && q.SiteUserID == r.User.UserID);
				if (title == null)
					_store.QuickFields.Remove(own);
				else if (id == 0)
					_store.QuickFields.Add(new ViewQuickField { ID = _store.QuickFields.Select(q => q.ID).DefaultIfEmpty().Max() + 1, SiteUserID = r.User.UserID, Subject = title });
				else
					(own ?? throw new CommandException("InvalidUserInput", "Unknown quick field")).Subject = title;
			}
			return new RemoteResponse();
		}
	}
}
