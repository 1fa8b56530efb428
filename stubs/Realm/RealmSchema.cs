// Stand-in for Realm (not served here): the default schema, i.e. the RealmObject classes a realm file
// may hold. Used by the store to turn class names read from a file back into types.
using System;
using System.Collections.Generic;

namespace Realms.Schema
{
    public static class RealmSchema
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<string, Type> DefaultTypes = new Dictionary<string, Type>();

        public static void AddDefaultTypes(IEnumerable<Type> types)
        {
            if (types == null)
            {
                throw new ArgumentNullException(nameof(types));
            }

            lock (Sync)
            {
                foreach (var type in types)
                {
                    if (type == null || !typeof(RealmObject).IsAssignableFrom(type))
                    {
                        throw new ArgumentException($"{type} is not a RealmObject class.", nameof(types));
                    }

                    DefaultTypes[Realms.RealmStore.ClassName(type)] = type;
                }
            }
        }

        /// <summary>The registered type for a class name kept in a file, or null.</summary>
        internal static Type FindType(string className)
        {
            lock (Sync)
            {
                return DefaultTypes.TryGetValue(className, out var type) ? type : null;
            }
        }
    }
}
