// Stand-in for Realm (not served here): where a realm lives and which schema version it has.
// A relative path is taken under the phone's data folder, as a realm's default folder on a phone.
using System;
using System.IO;

namespace Realms
{
    public class RealmConfiguration
    {
        public RealmConfiguration(string optionalPath = null)
        {
            var path = string.IsNullOrEmpty(optionalPath) ? "default.realm" : optionalPath;
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(Stubs.Phone.PhoneStorage.DataFolder, path);
            }

            DatabasePath = Path.GetFullPath(path);
        }

        internal string DatabasePath { get; }

        public ulong SchemaVersion { get; set; }
    }
}
