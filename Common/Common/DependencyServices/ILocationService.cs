using System;
using Common.Models;

namespace Common.DependencyServices
{
	/// <summary>
	/// The device's position (GPS) on the platform.
	/// </summary>
	public interface ILocationService
	{
		/// <summary>Whether the device's location service is switched on.</summary>
		bool IsLocationEnabled { get; }

		/// <summary>Starts reporting each new position to positionChanged, until StopListening.</summary>
		void StartListening(Action<GeoPosition> positionChanged);

		void StopListening();
	}
}
