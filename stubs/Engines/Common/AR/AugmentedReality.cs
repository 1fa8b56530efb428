// Stand-in for the AR engine's device check (a device; not rebuilt here): this machine has no AR
// camera, so it always answers unsupported, with the reason.
using System;

namespace Common.AR
{
	public static class AugmentedReality
	{
		public static void IsSupported(Action<bool, string> callback) => callback(false, "This device does not support augmented reality.");
	}
}
