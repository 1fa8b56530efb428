namespace BIMProxy
{
	/// <summary>
	/// The BIM service for long calls (model downloads): the same commands with a long timeout.
	/// </summary>
	public class SlowProxyClient : ProxyClient
	{
		public SlowProxyClient(string auth, int siteRightsID, string url) : base(auth, siteRightsID, url)
		{
			TimeoutMilis = 15 * 60 * 1000;
		}
	}
}
