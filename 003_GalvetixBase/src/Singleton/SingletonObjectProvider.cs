using Galvetix.Base.Cache;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Singleton
{
    /// <summary>
    /// Provides mechanism for Inversion of Control (Singleton).
    /// </summary>
    public class SingletonObjectProvider<T> where T : class, ISingletonProvider, new()
    {
        /// <summary>
        /// Singleton instance
        /// </summary>
        private static T _instance;

        /// <summary>
        /// Thread synchronisation.
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static T Instance
        {
            // There is one instance per closed generic type, and every read takes the lock. A
            // cached provider reporting NeedReload is dropped and rebuilt inside the lock, so only
            // one thread rebuilds. If Initialize throws, the field stays null and the next read
            // tries again.
            get
            {
                lock (syncRoot)
                {
                    if (_instance != null && _instance is ICachedObjectProvider)
                    {
                        if ((_instance as ICachedObjectProvider).NeedReload())
                            _instance = default(T);
                    }

                    return _instance ?? (_instance = Init());
                }
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns></returns>
        protected static T Init()
        {
            var instance = new T();
            instance.Initialize();
            return instance;
        }
    }
}
