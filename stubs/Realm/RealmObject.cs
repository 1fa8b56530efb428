// Stand-in for Realm (not served here): the base class of objects that a Realm stores.
// Public read/write properties of a subclass are what gets kept in the realm's file.
namespace Realms
{
    public abstract class RealmObject
    {
        /// <summary>The store that holds this object once it has been added; null while unmanaged.</summary>
        internal RealmStore Store;
    }
}
