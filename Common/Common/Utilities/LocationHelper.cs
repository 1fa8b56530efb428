using System;
using Common.DependencyServices;
using Common.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Common.Utilities
{
	/// <summary>
	/// Follows the device's position through the registered ILocationService. A move of at least
	/// the distance given to StartMonitoring is a major change, a smaller one minor. The last
	/// position is kept (in the settings file LocationHelper.json) for the next start.
	/// </summary>
	public class LocationHelper
	{
		const string FileName = "LocationHelper";
		static readonly Lazy<LocationHelper> instance = new Lazy<LocationHelper>(() => new LocationHelper());
		static GeoPosition savedPosition;

		double minimumDistance;
		GeoPosition lastMajorPosition;

		public static LocationHelper Instance => instance.Value;

		public static bool IsListening { get; private set; }

		/// <summary>The last known position; one at 0, 0 when none is known (callers read it unchecked).</summary>
		public static GeoPosition SavedPosition
		{
			get
			{
				if (savedPosition == null)
				{
					var json = SettingsBase.ReadFile(FileName);
					if (json != null)
						savedPosition = JsonConvert.DeserializeObject<GeoPosition>(json);
				}
				return savedPosition ?? new GeoPosition();
			}
			private set
			{
				savedPosition = value;
				SettingsBase.WriteFile(FileName, JsonConvert.SerializeObject(value));
			}
		}

		public event EventHandler PermissionStatusUpdated;
		public event EventHandler<GeoPosition> MinorPositionChange;
		public event EventHandler<GeoPosition> MajorPositionChange;

		static ILocationService Service => DependencyService.Get<ILocationService>();

		public bool LocationEnabled => Service?.IsLocationEnabled ?? false;

		/// <summary>
		/// Starts following the position; majorChangeMeters is the move that counts as a major change.
		/// Asks for the location permission when it is not given.
		/// </summary>
		public async void StartMonitoring(double majorChangeMeters)
		{
			var service = Service;
			if (IsListening || service == null)
				return;

			minimumDistance = majorChangeMeters;
			lastMajorPosition = null;
			IsListening = true;

			if (!await PermissionUtil.CheckPermission(Permission.Location))
			{
				await PermissionUtil.RequestPermission(Permission.Location);
				PermissionStatusUpdated?.Invoke(this, EventArgs.Empty);
			}
			if (IsListening)
				service.StartListening(OnPosition);
		}

		public void StopMonitoring()
		{
			if (!IsListening)
				return;
			IsListening = false;
			Service?.StopListening();
		}

		void OnPosition(GeoPosition position)
		{
			if (position == null || !IsListening)
				return;
			SavedPosition = position;
			Device.BeginInvokeOnMainThread(() =>
			{
				if (lastMajorPosition == null || DistanceInMeters(lastMajorPosition, position) >= minimumDistance)
				{
					lastMajorPosition = position;
					MajorPositionChange?.Invoke(this, position);
				}
				else
				{
					MinorPositionChange?.Invoke(this, position);
				}
			});
		}

		static double DistanceInMeters(GeoPosition a, GeoPosition b)
		{
			const double earthRadius = 6371000;
			double Rad(double degrees) => degrees * Math.PI / 180;
			var dLat = Rad(b.Latitude - a.Latitude);
			var dLon = Rad(b.Longitude - a.Longitude);
			var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
			        Math.Cos(Rad(a.Latitude)) * Math.Cos(Rad(b.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			return 2 * earthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
		}
	}
}
