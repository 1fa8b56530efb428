namespace BIMProxy
{
	/// <summary>
	/// What the caller's site rights give access to.
	/// </summary>
	public class ViewSiteRight
	{
		public int SiteID { get; set; }
	}
}
