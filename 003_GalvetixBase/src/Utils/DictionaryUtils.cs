using System.Collections.Generic;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Utils
{
    public class DictionaryUtils
    {
    }

    public static class DictionaryExtension
    {
        /// <summary>
        /// Gets the value for the key if it exists in the dictionary, otherwise default(TValue).
        /// </summary>
        /// <typeparam name="TKey">A certain type that is used as a key for the input dictionary</typeparam>
        /// <typeparam name="TValue">A certain type that is used as a value for the input dictionary</typeparam>
        /// <param name="dictionary">Input dictionary</param>
        /// <param name="key">The key that is used to look up the result</param>
        /// <returns>Either dictionary value or default(TValue)</returns>
        /// <seealso cref="GetIfExists{TKey,TValue}(System.Collections.Generic.IDictionary{TKey,TValue},TKey,TValue)"/> 
        public static TValue GetIfExists<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            // A key that is present returns its stored value, even when that value equals
            // default(TValue).
            return GetIfExists(dictionary, key, default(TValue));
        }

        /// <summary>
        /// Gets the value for the key if it exists in the dictionary, otherwise the given default value.
        /// </summary>
        /// <typeparam name="TKey">A certain type that is used as a key for the input dictionary</typeparam>
        /// <typeparam name="TValue">A certain type that is used as a value for the input dictionary</typeparam>
        /// <param name="dictionary">Input dictionary</param>
        /// <param name="key">The key that is used to look up the result</param>
        /// <param name="defValue">The value that we want to receive if the key does not exist</param>
        /// <returns>Either dictionary value or default value you defined</returns>
        /// <seealso cref="GetIfExists{TKey,TValue}(System.Collections.Generic.IDictionary{TKey,TValue},TKey)"/>
        public static TValue GetIfExists<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defValue)
        {
            TValue retVal;
            // Does a single lookup through TryGetValue. A null dictionary throws
            // NullReferenceException, and a null key throws ArgumentNullException for
            // Dictionary<TKey,TValue>. defValue is returned only when the key is absent: {"a": 0}
            // with key "a" and default 5 gives 0.
            return dictionary.TryGetValue(key, out retVal) ? retVal : defValue;
        }
    }
}
