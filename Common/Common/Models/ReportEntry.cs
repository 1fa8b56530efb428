using System.Collections.Generic;

namespace Common.Models
{
	/// <summary>
	/// One entry of a registration's history: two header texts (e.g. date and title), its lines
	/// and attached files.
	/// </summary>
	public class ReportEntry : IReportGroupItem
	{
		public string Header1 { get; set; }

		public string Header2 { get; set; }

		public RowFormatting Formatting { get; set; }

		public List<ReportLine> Lines { get; set; }

		public List<ReportAttachment> Attachments { get; set; }
	}
}
