/*
 * Names how an app version compares with the latest and supported ones.
 */
namespace Common.Utilities
{
	public enum VersionCheckResult
	{
		Undefined,
		IsLatest,
		OlderSupported,
		OlderUnsupported
	}
}
