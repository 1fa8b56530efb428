namespace Common.Models
{
	/// <summary>
	/// The images of a 3D location: the drawing far and close up, and the 3D view.
	/// </summary>
	public class ReportLocation2D3D : IReportGroupItem
	{
		public string Image2DFarURL { get; set; }

		public string Image2DCloseURL { get; set; }

		public string Image3DURL { get; set; }
	}
}
