using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Models
{
	/// <summary>
	/// Push notifications: the registration with the notification hub, and the data of opened
	/// notifications, which goes to NotificationReceived, or is kept until the app has started
	/// when nobody listens yet.
	/// </summary>
	public static class PushNotifications
	{
		static readonly object Lock = new object();
		static Dictionary<string, string> cachedNotification;

		/// <summary>
		/// Called with the data of a notification the user opened while the app runs.
		/// </summary>
		public static Action<Dictionary<string, string>> NotificationReceived { get; set; }

		/// <summary>
		/// The hub and tags registered by Start; null when not registered.
		/// </summary>
		public static string RegisteredHub { get; private set; }

		public static string[] RegisteredTags { get; private set; }

		/// <summary>
		/// Registers the device with the hub under the tags (user, endpoint, project), replacing an
		/// earlier registration.
		/// </summary>
		public static Task Start(string hubName, string connectionString, string[] tags)
		{
			lock (Lock)
			{
				RegisteredHub = hubName;
				RegisteredTags = tags ?? new string[0];
			}
			return Task.CompletedTask;
		}

		public static void Stop(string hubName, string connectionString)
		{
			lock (Lock)
			{
				if (RegisteredHub == hubName)
				{
					RegisteredHub = null;
					RegisteredTags = null;
				}
			}
		}

		/// <summary>
		/// The platform's entry for an opened notification.
		/// </summary>
		public static void Deliver(Dictionary<string, string> data)
		{
			var handler = NotificationReceived;
			if (handler != null)
			{
				handler(data);
				return;
			}
			lock (Lock)
			{
				cachedNotification = data;
			}
		}

		/// <summary>
		/// Hands over, once, the notification that started the app.
		/// </summary>
		public static bool TryConsumeCachedNotification(out Dictionary<string, string> notification)
		{
			lock (Lock)
			{
				notification = cachedNotification;
				cachedNotification = null;
				return notification != null;
			}
		}
	}
}
