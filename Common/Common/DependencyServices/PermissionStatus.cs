/*
 * Names the states a device permission can be in.
 */
namespace Common.DependencyServices
{
	public enum PermissionStatus
	{
		Unknown,
		Denied,
		Restricted,
		Granted
	}
}
