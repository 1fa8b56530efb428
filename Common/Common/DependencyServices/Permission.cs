/*
 * Names device permissions; Notifications is an alias with the same value as Notification.
 */
namespace Common.DependencyServices
{
	public enum Permission
	{
		Camera,
		Location,
		Photos,
		Storage,
		ExternalStorage,
		FileWrite,
		Notification,
		Notifications = Notification
	}
}
