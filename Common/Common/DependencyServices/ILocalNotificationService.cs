/*
 * Declares a service that clears one scheduled or delivered local notification, chosen by its ID.
 */
namespace Common.DependencyServices
{
	public interface ILocalNotificationService
	{
		void ClearScheduledOrDeliveredNotification(int notificationID);
	}
}
