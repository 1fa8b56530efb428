/*
 * Report line that also carries optional checklist, checklist type and reflected checklist IDs.
 */
using Common.Models;

namespace Field.ViewModels
{
    public class TaskReportLine : ReportLine
	{
		public int? ChecklistID { get; set; }
		public int? ChecklistTypeID { get; set; }
        public int? ReflectedChecklistID { get; set; }
    }
}
