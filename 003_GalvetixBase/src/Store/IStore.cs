/*
 * Key-value store of objects, with a typed Get<T> alongside the untyped Get, and a Remove that
 * returns an object.
 */
namespace Galvetix.Base.Store
{
    public interface IStore
    {
        void Store(string key, object value);
        object Remove(string key);
        object Get(string key);
        T Get<T>(string key);
        bool ContainsKey(string key);
    }
}
