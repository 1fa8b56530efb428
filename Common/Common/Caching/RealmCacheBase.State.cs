namespace Common.Caching
{
	/// <summary>
	/// The status flags of RealmCacheBase.
	/// </summary>
	public abstract partial class RealmCacheBase
	{
		public bool Updating { get; protected set; }

		public bool UpdateFailed { get; protected set; }

		public bool LoadingLocalData { get; protected set; }
	}
}
