using System;
using Ninject;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Singleton
{
    /// <summary>
    /// Resolves from the kernel on every access; whether that yields a new object depends on the
    /// binding's scope.
    /// </summary>
    [Serializable]
    public class ObjectProviderNonCached<T> : IObjectProvider<T>
    {
        ///<summary>
        /// Gets an instance of provider type
        ///</summary>
        public virtual T Instance
        {
            get { return GetInstance(); }
        }

        /// <summary>
        /// Gets an instance of T type.
        /// </summary>
        public static T GetInstance()
        {
            return SingletonKernel.Instance.Get<T>();
        }

        public static T GetInstance(Type type)
        {
            // Throws InvalidCastException if the resolved object is not a T.
            return (T) SingletonKernel.Instance.Get(type);
        }
    }
}
