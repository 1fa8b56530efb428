// Stand-in for Realm (not served here): the linker hint [Preserve] that Realm model classes carry.
// Nothing is linked away here, so it only records what the caller wrote.
using System;

namespace Realms
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}
