using System.Diagnostics.Metrics;
using System.Threading;

namespace FieldHost
{
	/// <summary>
	/// How many of the app's requests to this machine's server are under way, from the HTTP client's
	/// own active-requests counter; the screen waits for them before it settles. Requests to outside
	/// addresses aren't counted: they may hang until their timeout.
	/// </summary>
	public static class ServerRequests
	{
		static long _active;
		static readonly MeterListener Listener = new MeterListener();

		public static long Active => Interlocked.Read(ref _active);

		public static void Count()
		{
			Listener.InstrumentPublished = (instrument, listener) =>
			{
				if (instrument.Meter.Name == "System.Net.Http" && instrument.Name == "http.client.active_requests")
					listener.EnableMeasurementEvents(instrument);
			};
			Listener.SetMeasurementEventCallback<long>((instrument, change, tags, state) =>
			{
				foreach (var tag in tags)
					if (tag.Key == "server.address" && (tag.Value as string == "localhost" || tag.Value as string == "127.0.0.1"))
						Interlocked.Add(ref _active, change);
			});
			Listener.Start();
		}
	}
}
