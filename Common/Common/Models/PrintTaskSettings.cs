namespace Common.Models
{
	/// <summary>
	/// The choices made before a task's PDF report is printed.
	/// </summary>
	public class PrintTaskSettings
	{
		public bool IncludeAttachments { get; set; }
		public bool ExtraLargeImages { get; set; }
	}
}
