namespace Common.Models
{
	/// <summary>
	/// One block of a Report: a header, a column of lines, an entry, location images, or an item
	/// the app adds itself.
	/// </summary>
	public interface IReportGroupItem
	{
	}
}
