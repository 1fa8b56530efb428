namespace Common.Models
{
	/// <summary>
	/// A filter of registrations (tasks, checklists, captures) that a drawing can be opened with.
	/// </summary>
	public interface IFilter
	{
	}
}
