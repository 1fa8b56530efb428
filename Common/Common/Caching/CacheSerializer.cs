using System;
using Newtonsoft.Json;

namespace Common.Caching
{
	/// <summary>
	/// The text form that cache rows and queued actions keep their objects in (JSON).
	/// </summary>
	internal static class CacheSerializer
	{
		static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			// Lists created by constructors are replaced, not appended to, when read back.
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
		};

		public static string Serialize(object value)
		{
			return value == null ? null : JsonConvert.SerializeObject(value, Settings);
		}

		public static T Deserialize<T>(string text)
		{
			return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text, Settings);
		}

		public static object Deserialize(string text, Type type)
		{
			return string.IsNullOrEmpty(text) ? null : JsonConvert.DeserializeObject(text, type, Settings);
		}
	}
}
