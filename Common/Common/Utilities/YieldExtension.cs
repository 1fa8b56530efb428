using System.Collections.Generic;

namespace Common.Utilities
{
	public static class YieldExtension
	{
		/// <summary>
		/// A new list holding only the item.
		/// </summary>
		public static List<T> LYield<T>(this T item)
		{
			return new List<T> { item };
		}

		/// <summary>
		/// A sequence of only the item.
		/// </summary>
		public static IEnumerable<T> Yield<T>(this T item)
		{
			yield return item;
		}
	}
}
