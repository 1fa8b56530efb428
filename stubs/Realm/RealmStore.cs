// Stand-in for Realm (not served here): the objects of one realm file, kept in memory and written to
// that file as JSON (one array per class, each object's public read/write properties) on each commit,
// so that what one run writes the next run reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Realms
{
    internal sealed class RealmStore
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        /// <summary>Objects by class, in insertion order.</summary>
        private readonly Dictionary<Type, List<RealmObject>> objects = new Dictionary<Type, List<RealmObject>>();

        /// <summary>Classes read from the file whose type has not been asked for yet.</summary>
        private readonly Dictionary<string, JsonArray> unread = new Dictionary<string, JsonArray>();

        private bool onDisk;

        internal RealmStore(string path)
        {
            Path = path;
            Load();
        }

        internal object Sync { get; } = new object();

        internal string Path { get; }

        internal ulong SchemaVersion { get; private set; }

        /// <summary>Thread that is inside a write transaction, or -1.</summary>
        internal int WritingThread { get; set; } = -1;

        internal bool InWriteOnCurrentThread => WritingThread == Environment.CurrentManagedThreadId;

        internal static string ClassName(Type type) => type.Name;

        internal void UseSchemaVersion(ulong version)
        {
            lock (Sync)
            {
                // Stored classes are matched by property name, so a newer schema reads older files;
                // the version written from now on is the newer one.
                if (version > SchemaVersion)
                {
                    SchemaVersion = version;
                }
            }
        }

        /// <summary>
        /// A file deleted from outside (e.g. a cache cleanup) empties the realm, as a fresh file would.
        /// </summary>
        internal void ForgetIfFileDeleted()
        {
            lock (Sync)
            {
                if (onDisk && !File.Exists(Path) && WritingThread == -1)
                {
                    foreach (var list in objects.Values)
                    {
                        foreach (var obj in list)
                        {
                            obj.Store = null;
                        }
                    }

                    objects.Clear();
                    unread.Clear();
                    onDisk = false;
                }
            }
        }

        /// <summary>The objects of a class as they are now (a copy, so callers may remove while iterating).</summary>
        internal List<T> Snapshot<T>() where T : RealmObject
        {
            lock (Sync)
            {
                return ListOf(typeof(T)).Cast<T>().ToList();
            }
        }

        internal void Add(RealmObject obj)
        {
            lock (Sync)
            {
                ListOf(obj.GetType()).Add(obj);
                obj.Store = this;
            }
        }

        internal void Remove(RealmObject obj)
        {
            lock (Sync)
            {
                ListOf(obj.GetType()).Remove(obj);
                obj.Store = null;
            }
        }

        /// <summary>The state before a write: which objects are held and each one's values.</summary>
        internal Dictionary<Type, List<(RealmObject Obj, JsonObject Values)>> Capture()
        {
            lock (Sync)
            {
                return objects.ToDictionary(
                    pair => pair.Key,
                    pair => pair.Value.Select(o => (o, ToJson(o))).ToList());
            }
        }

        /// <summary>Puts back the state captured before a write that failed.</summary>
        internal void Restore(Dictionary<Type, List<(RealmObject Obj, JsonObject Values)>> captured)
        {
            lock (Sync)
            {
                foreach (var list in objects.Values)
                {
                    foreach (var obj in list)
                    {
                        obj.Store = null;
                    }
                }

                objects.Clear();
                foreach (var pair in captured)
                {
                    var list = new List<RealmObject>();
                    foreach (var (obj, values) in pair.Value)
                    {
                        FromJson(obj, values);
                        obj.Store = this;
                        list.Add(obj);
                    }

                    objects[pair.Key] = list;
                }
            }
        }

        /// <summary>Writes every class to the file, replacing it as a whole.</summary>
        internal void Save()
        {
            lock (Sync)
            {
                var classes = new JsonObject();
                foreach (var pair in unread)
                {
                    classes[pair.Key] = pair.Value.DeepClone();
                }

                foreach (var pair in objects)
                {
                    var array = new JsonArray();
                    foreach (var obj in pair.Value)
                    {
                        array.Add(ToJson(obj));
                    }

                    classes[ClassName(pair.Key)] = array;
                }

                var root = new JsonObject
                {
                    ["schemaVersion"] = SchemaVersion,
                    ["classes"] = classes,
                };

                var folder = System.IO.Path.GetDirectoryName(Path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                var temp = Path + ".writing";
                File.WriteAllText(temp, root.ToJsonString(JsonOptions));
                File.Move(temp, Path, true);
                onDisk = true;
            }
        }

        private void Load()
        {
            if (!File.Exists(Path))
            {
                return;
            }

            var root = JsonNode.Parse(File.ReadAllText(Path)) as JsonObject
                ?? throw new InvalidDataException($"Realm file {Path} does not hold a realm.");
            SchemaVersion = root["schemaVersion"]?.GetValue<ulong>() ?? 0;
            if (root["classes"] is JsonObject classes)
            {
                foreach (var pair in classes)
                {
                    if (pair.Value is JsonArray array)
                    {
                        unread[pair.Key] = (JsonArray)array.DeepClone();
                    }
                }
            }

            onDisk = true;

            // Classes of the default schema are read at once; others when first asked for.
            foreach (var name in unread.Keys.ToList())
            {
                var type = Realms.Schema.RealmSchema.FindType(name);
                if (type != null)
                {
                    ListOf(type);
                }
            }
        }

        private List<RealmObject> ListOf(Type type)
        {
            if (objects.TryGetValue(type, out var list))
            {
                return list;
            }

            list = new List<RealmObject>();
            var name = ClassName(type);
            if (unread.TryGetValue(name, out var stored))
            {
                unread.Remove(name);
                foreach (var node in stored)
                {
                    if (node is JsonObject values)
                    {
                        var obj = (RealmObject)Activator.CreateInstance(type, nonPublic: true);
                        FromJson(obj, values);
                        obj.Store = this;
                        list.Add(obj);
                    }
                }
            }

            objects[type] = list;
            return list;
        }

        private static IEnumerable<PropertyInfo> StoredProperties(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                    && p.GetMethod.IsPublic && p.SetMethod.IsPublic);

        private static JsonObject ToJson(RealmObject obj)
        {
            var values = new JsonObject();
            foreach (var property in StoredProperties(obj.GetType()))
            {
                values[property.Name] = JsonSerializer.SerializeToNode(property.GetValue(obj), property.PropertyType, JsonOptions);
            }

            return values;
        }

        private static void FromJson(RealmObject obj, JsonObject values)
        {
            foreach (var property in StoredProperties(obj.GetType()))
            {
                // A property the file does not have (added by a newer schema) keeps its default.
                if (values.TryGetPropertyValue(property.Name, out var node))
                {
                    property.SetValue(obj, node == null ? null : node.Deserialize(property.PropertyType, JsonOptions));
                }
            }
        }
    }
}
