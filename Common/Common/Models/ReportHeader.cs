namespace Common.Models
{
	/// <summary>
	/// A section heading.
	/// </summary>
	public class ReportHeader : IReportGroupItem
	{
		public string Title { get; set; }
	}
}
