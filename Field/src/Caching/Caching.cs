/*
 * Lists the views by which a cached checklist list or task list can be selected.
 */
namespace Field.Caching
{
	public enum ChecklistListCacheMode
	{
		Filter = 0,
		Room = 1,
		Zone = 2,
		Element3D = 3,
	}

	public enum TaskListCacheMode
	{
		Folder = 0,
		CustomTaskFilter = 1,
		Room = 2,
		Zone = 3,
		Element3D = 4,
	}
}
