using System;
using System.Collections.Generic;

namespace Common.Models
{
	/// <summary>
	/// A local notification. Scheduled ones are kept by ID in Scheduled, where the platform's
	/// notification service shows them and clears them; a newer one replaces one with the same ID.
	/// </summary>
	public class Notification
	{
		static readonly Dictionary<int, Notification> scheduled = new Dictionary<int, Notification>();

		public Notification(string title, string message, Dictionary<string, string> data, int secondsAfterNow = 0)
		{
			Title = title;
			Message = message;
			Data = data ?? new Dictionary<string, string>();
			DueTime = DateTime.Now.AddSeconds(Math.Max(0, secondsAfterNow));
		}

		public string Title { get; }

		public string Message { get; }

		/// <summary>
		/// What the app is given when the notification is opened (see PushNotifications).
		/// </summary>
		public Dictionary<string, string> Data { get; }

		public DateTime DueTime { get; }

		/// <summary>
		/// The scheduled notifications by ID; lock on it while using it.
		/// </summary>
		public static Dictionary<int, Notification> Scheduled => scheduled;

		public void Schedule(int id)
		{
			lock (scheduled)
			{
				scheduled[id] = this;
			}
		}
	}
}
