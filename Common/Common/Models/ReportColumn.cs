using System.Collections.Generic;
using System.Linq;

namespace Common.Models
{
	/// <summary>
	/// Lines in two columns, shown side by side on wide screens and one after the other on
	/// narrow ones.
	/// </summary>
	public class ReportColumn : IReportGroupItem
	{
		/// <summary>
		/// Values longer than this are laid out below their label when Formatting is Auto.
		/// </summary>
		const int LongTextLength = 40;

		public string Title { get; set; }

		public RowFormatting Formatting { get; set; }

		public List<ReportLine> ColumnA { get; set; }

		public List<ReportLine> ColumnB { get; set; }

		public bool ContainsLongTexts => (ColumnA ?? new List<ReportLine>()).Concat(ColumnB ?? new List<ReportLine>())
			.Any(line => line?.Value?.Length > LongTextLength || line?.Value?.Contains("\n") == true);
	}
}
