/*
 * Keeps objects by string key in a dictionary owned by each instance. Store adds a new key or
 * overwrites an existing one, and Get returns null or default(T) for an absent key.
 */
using System.Collections.Generic;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Store
{
    /// <summary>
    /// Similar to a HttpContext store, this store keeps keyed objects by request.
    /// </summary>
    public class RequestStore : IStore
    {
        private readonly Dictionary<string, object> _storeDict;

        public RequestStore()
        {
            _storeDict = new Dictionary<string, object>();
        }

        public void Store(string key, object value)
        {
            if (_storeDict.ContainsKey(key))
                _storeDict[key] = value;
            else
                _storeDict.Add(key, value);
        }

        public object Remove(string key)
        {
            // The dictionary indexer throws KeyNotFoundException for an absent key, so Remove
            // needs a key that is known to be present.
            var removed = _storeDict[key];
            _storeDict.Remove(key);
            return removed;
        }

        public object Get(string key)
        {
            if (_storeDict.ContainsKey(key))
            {
                return _storeDict[key];
            }

            return null;
        }

        public T Get<T>(string key)
        {
            if (_storeDict.ContainsKey(key))
            {
                // A stored value of another type throws InvalidCastException here rather than
                // returning default(T).
                return (T)_storeDict[key];
            }
            return default(T);
        }

        public bool ContainsKey(string key)
        {
            return _storeDict.ContainsKey(key);
        }
    }
}
