/*
 * Defines a delegate that builds an item for a key, and a singleton provider that reports when it
 * needs reloading.
 */
namespace Galvetix.Base.Cache
{
    public delegate T GetItemForCache<TKey, T>(TKey key);

    public interface ICachedObjectProvider : Base.Singleton.ISingletonProvider
    {
        bool NeedReload();
    }
}
