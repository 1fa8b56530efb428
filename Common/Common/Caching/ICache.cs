using System;

namespace Common.Caching
{
	/// <summary>
	/// The state every cache shows, whatever its base.
	/// </summary>
	public interface ICache
	{
		bool Updating { get; }
		bool UpdateFailed { get; }
		bool DataLoaded { get; }
		DateTime? LastUpdated { get; }
	}
}
