// Stand-in for the AR engine's device check (a device; not rebuilt here): the AR page stand-in
// stands in for the AR camera, so the device answers supported.
using System;

namespace Common.AR
{
	public static class AugmentedReality
	{
		public static void IsSupported(Action<bool, string> callback) => callback(true, null);
	}
}
