/*
 * Gathers the creator, deadline and responsible person of a send-checklist task as display text.
 */
using System;
using Common.Caching.Synchronization;
using Common.Controls;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using Field.Service;
using Field.Utilities.ExtensionMethods;
using Field.ViewModels;
using Xamarin.Forms;

namespace Field.ViewModels
{
    public class SendChecklistStatus : IReportGroupItem
	{
		public string CreatedBy { get; set; }
		public DateTime Created { get; set; }
		public string Deadline { get; set; }
		public string Responsible { get; set; }
		public SendChecklistStatus(SendChecklistTask task)
		{
			CreatedBy = task.Creator.NameAndCompany;
			Deadline = task.Deadline.ToDateTime().FormatDate();
			// The responsible stays null, without an exception, when the task has no assignee or
			// the assignee has no responsible.
			Responsible = task.AssignedTo?.Responsible?.NameAndCompany;
		}
	}
}
