using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.DependencyServices;
using Common.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Models
{
	/// <summary>
	/// Settings kept as a JSON file in the Settings folder under the app's data folder; the file
	/// is named after the settings type and, when set, the Prefix. Members marked
	/// IgnoreDataMember stay in memory only.
	/// </summary>
	public abstract class SettingsBase
	{
		static readonly object FileLock = new object();

		static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
		{
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			NullValueHandling = NullValueHandling.Include,
		};

		readonly Type settingsType;

		protected SettingsBase(Type type)
		{
			settingsType = type ?? GetType();
		}

		/// <summary>
		/// Tells apart several files of one settings type, e.g. one per project and user.
		/// </summary>
		[JsonIgnore]
		protected string Prefix { get; set; }

		string FileName => settingsType.Name + (string.IsNullOrEmpty(Prefix) ? "" : "_" + Prefix);

		/// <summary>
		/// Reads the saved values into this object; without a saved file the values stay as they are.
		/// </summary>
		public void Load()
		{
			var json = ReadFile(FileName);
			if (json == null)
				return;
			try
			{
				JsonConvert.PopulateObject(json, this, JsonSettings);
			}
			catch (JsonException e)
			{
				e.ReportError("Unreadable settings file " + FileName + "; the values stay as they are.");
			}
		}

		public void Save()
		{
			WriteFile(FileName, JsonConvert.SerializeObject(this, settingsType, Formatting.Indented, JsonSettings));
		}

		/// <summary>
		/// Loads the public static settable properties of a static settings class from its file.
		/// </summary>
		internal static void LoadStatic(Type type)
		{
			var json = ReadFile(type.Name);
			if (json == null)
				return;
			try
			{
				var values = JObject.Parse(json);
				foreach (var property in StaticProperties(type))
				{
					if (values.TryGetValue(property.Name, out var token))
						property.SetValue(null, token.ToObject(property.PropertyType));
				}
			}
			catch (JsonException e)
			{
				e.ReportError("Unreadable settings file " + type.Name + "; the values stay as they are.");
			}
		}

		internal static void SaveStatic(Type type)
		{
			var values = new JObject();
			foreach (var property in StaticProperties(type))
			{
				var value = property.GetValue(null);
				values[property.Name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
			}
			WriteFile(type.Name, values.ToString(Formatting.Indented));
		}

		static PropertyInfo[] StaticProperties(Type type) =>
			type.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.CanRead && p.CanWrite).ToArray();

		static string FilePath(string name)
		{
			var root = DependencyServiceFactory.FileSystem?.RootFolderPath
				?? throw new InvalidOperationException("No IFileSystem is registered, so there is no data folder for settings.");
			return Path.Combine(root, "Settings", name + ".json");
		}

		internal static string ReadFile(string name)
		{
			var path = FilePath(name);
			lock (FileLock)
				return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		internal static void WriteFile(string name, string json)
		{
			var path = FilePath(name);
			lock (FileLock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				var temp = path + ".tmp";
				File.WriteAllText(temp, json);
				File.Move(temp, path, true);
			}
		}
	}
}
