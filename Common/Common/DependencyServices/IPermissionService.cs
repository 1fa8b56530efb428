using System.Threading.Tasks;

namespace Common.DependencyServices
{
	/// <summary>
	/// The platform's permission system, as PermissionUtil uses it.
	/// </summary>
	public interface IPermissionService
	{
		Task<PermissionStatus> CheckStatusAsync(Permission permission);

		/// <summary>Asks the user when not yet decided; returns the status after.</summary>
		Task<PermissionStatus> RequestAsync(Permission permission);
	}
}
