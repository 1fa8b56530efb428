/*
 * Names the kinds of network connection a device can have, including none.
 */
namespace Common.DependencyServices
{
	public enum ConnectionType
	{
		None,
		Wifi,
		Mobile,
		Other
	}
}
