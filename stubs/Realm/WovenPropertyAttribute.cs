// Stand-in for Realm (not served here): the marker [WovenProperty] that Realm's weaver puts on stored
// properties. Properties here are plain auto-properties; the marker carries no behaviour.
using System;

namespace Realms
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public sealed class WovenPropertyAttribute : Attribute
    {
    }
}
