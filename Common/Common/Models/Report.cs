using System.Collections.Generic;

namespace Common.Models
{
	/// <summary>
	/// A registration's report as shown on screen: title line, then its blocks in order.
	/// </summary>
	public class Report
	{
		public string Number { get; set; }

		public string Title { get; set; }

		public string TypeName { get; set; }

		/// <summary>
		/// Status colour (RGB) shown beside the title; null shows none.
		/// </summary>
		public uint? Color { get; set; }

		public string FooterText { get; set; }

		public List<IReportGroupItem> Groups { get; set; } = new List<IReportGroupItem>();
	}
}
