namespace Common.DependencyServices
{
	/// <summary>
	/// The settings the platform shows for the app outside it (such as a settings bundle).
	/// </summary>
	public interface IAppSettings
	{
		bool GetBool(string key);

		void SetBool(string key, bool value);
	}
}
