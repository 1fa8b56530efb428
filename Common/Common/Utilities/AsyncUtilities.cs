using System.Threading.Tasks;

namespace Common.Utilities
{
	public static class AsyncUtilities
	{
		/// <summary>
		/// Waits for the task and returns its result; its error is thrown as it is (not wrapped).
		/// </summary>
		public static T RunSync<T>(Task<T> task)
		{
			return task.GetAwaiter().GetResult();
		}
	}
}
