/*
 * Turns the audit entries of a send-checklist task into display rows, each with the author's name
 * and company, the description and a formatted time.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Caching.Synchronization;
using Common.Models;
using Common.Utilities;
using Field.Caching.Synchronization;
using Field.Service;
using Field.Utilities.ExtensionMethods;

namespace Field.ViewModels
{
    public class SendChecklistAudits : IReportGroupItem
	{
		public List<Audit> Audits;
		public SendChecklistAudits(List<SendChecklistTaskEntry> audits)
		{
			Audits = audits.Select(a => new Audit
			{
				Author = a.Author.NameAndCompany,
				Description = a.Description,
				Time = a.Timestamp.ToDateTime().FormatDate(true)
			}).ToList();
		}

		/// <summary>
		/// Every field is plain text, so the time is formatted once here and not when it is shown.
		/// </summary>
		public class Audit
		{
			public string Author;
			public string Description;

			public string Time;
		}
	}
}
