using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Common.Utilities.WeakEventManager
{
	/// <summary>
	/// Keeps event handlers without keeping their targets alive: a handler whose target has been
	/// collected is dropped. Several events share one manager, told apart by name (the name of
	/// the event whose add/remove accessor adds or removes the handler).
	/// </summary>
	public class WeakEventManager
	{
		readonly Dictionary<string, List<(WeakReference Target, MethodInfo Method)>> handlers =
			new Dictionary<string, List<(WeakReference, MethodInfo)>>();

		public void AddEventHandler(EventHandler handler, [CallerMemberName] string eventName = "")
		{
			if (handler == null)
				return;
			lock (handlers)
			{
				if (!handlers.TryGetValue(eventName, out var list))
					handlers[eventName] = list = new List<(WeakReference, MethodInfo)>();
				list.Add((handler.Target == null ? null : new WeakReference(handler.Target), handler.GetMethodInfo()));
			}
		}

		public void RemoveEventHandler(EventHandler handler, [CallerMemberName] string eventName = "")
		{
			if (handler == null)
				return;
			lock (handlers)
			{
				if (!handlers.TryGetValue(eventName, out var list))
					return;
				var method = handler.GetMethodInfo();
				var index = list.FindIndex(h => h.Method == method &&
					(h.Target == null ? handler.Target == null : ReferenceEquals(h.Target.Target, handler.Target)));
				if (index >= 0)
					list.RemoveAt(index);
			}
		}

		/// <summary>
		/// Calls the live handlers of the named event, in the order they were added.
		/// </summary>
		public void RaiseEvent(object sender, EventArgs args, string eventName)
		{
			List<(object Target, MethodInfo Method)> toCall;
			lock (handlers)
			{
				if (!handlers.TryGetValue(eventName, out var list))
					return;
				list.RemoveAll(h => h.Target != null && !h.Target.IsAlive);
				toCall = list.Select(h => (h.Target?.Target, h.Method)).ToList();
			}

			foreach (var (target, method) in toCall)
			{
				if (target == null && !method.IsStatic)
					continue;
				method.Invoke(target, new[] { sender, args });
			}
		}
	}
}
