namespace Common.Models
{
	/// <summary>
	/// The drawing images of a 2D location: far and close up.
	/// </summary>
	public class ReportLocation2D : IReportGroupItem
	{
		public string ImageFarURL { get; set; }

		public string ImageCloseURL { get; set; }
	}
}
