using System.Collections.Generic;
using Common.Models;
using Newtonsoft.Json;

namespace Common.Utilities
{
	/// <summary>
	/// Named on/off settings of the app, kept in the settings file AppSettings.json; an unknown
	/// name reads as false.
	/// </summary>
	public static class AppSettings
	{
		const string FileName = "AppSettings";
		static readonly object Sync = new object();
		static Dictionary<string, bool> values;

		public static bool GetBoolean(string key)
		{
			lock (Sync)
				return Values.TryGetValue(key, out var value) && value;
		}

		public static void SetBoolean(string key, bool value)
		{
			lock (Sync)
			{
				Values[key] = value;
				SettingsBase.WriteFile(FileName, JsonConvert.SerializeObject(values, Formatting.Indented));
			}
		}

		static Dictionary<string, bool> Values
		{
			get
			{
				if (values == null)
				{
					var json = SettingsBase.ReadFile(FileName);
					values = (json == null ? null : JsonConvert.DeserializeObject<Dictionary<string, bool>>(json)) ?? new Dictionary<string, bool>();
				}
				return values;
			}
		}
	}
}
