using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Common.Utilities
{
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Whether both hold the same items the same number of times, in any order; null counts
		/// as empty.
		/// </summary>
		public static bool UnorderedEqual<T>(this IEnumerable<T> first, IEnumerable<T> second)
		{
			var a = first?.ToList() ?? new List<T>();
			var b = second?.ToList() ?? new List<T>();
			if (a.Count != b.Count)
				return false;

			var counts = new Dictionary<T, int>();
			var nulls = 0;
			foreach (var item in a)
			{
				if (item == null)
					nulls++;
				else
					counts[item] = counts.TryGetValue(item, out var n) ? n + 1 : 1;
			}
			foreach (var item in b)
			{
				if (item == null)
				{
					if (--nulls < 0)
						return false;
				}
				else if (!counts.TryGetValue(item, out var n) || n == 0)
					return false;
				else
					counts[item] = n - 1;
			}
			return true;
		}

		/// <summary>
		/// Runs the action on the items in batches of batchSize, e.g. 120 items in batches of 50
		/// give batches of 50, 50 and 20.
		/// </summary>
		public static void BatchForEach<T>(this IEnumerable<T> items, int batchSize, Action<List<T>> action)
		{
			var batch = new List<T>(batchSize);
			foreach (var item in items ?? Enumerable.Empty<T>())
			{
				batch.Add(item);
				if (batch.Count == batchSize)
				{
					action(batch);
					batch = new List<T>(batchSize);
				}
			}
			if (batch.Count > 0)
				action(batch);
		}
	
		/// <summary>
		/// Runs the action on each item; the items are read first, so the action may change the source.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			if (items == null)
				return;
			foreach (var item in items.ToList())
				action(item);
		}

		/// <summary>
		/// Maps the items in batches of batchSize and joins the results, e.g. to keep the IN lists
		/// of database queries short.
		/// </summary>
		public static List<TResult> BatchMap<T, TResult>(this IEnumerable<T> items, int batchSize, Func<List<T>, IEnumerable<TResult>> map)
		{
			var results = new List<TResult>();
			items.BatchForEach(batchSize, batch => results.AddRange(map(batch)));
			return results;
		}

		/// <summary>
		/// The items of an untyped collection (such as a list view's ItemsSource) as a list.
		/// </summary>
		public static List<object> GetList(this IEnumerable items)
		{
			return items?.Cast<object>().ToList() ?? new List<object>();
		}
	}
}
