using System.Linq;
using log4net;
using Ninject;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Singleton
{

    /// <summary>
    /// Provides mechanism for Inversion of Control.
    /// </summary>
    public class ObjectProvider<T> : ObjectProviderNonCached<T>
    {
        #region Fields

        /// <summary>
        /// The cached instance.
        /// </summary>
        protected T Cached = default(T);

        #endregion

        ///<summary>
        /// Gets an instance of provider type
        ///</summary>
        public override T Instance
        {
            get
            {
                // The cache belongs to this provider object and is not shared with other
                // providers. A null result is resolved again on the next read.
                if (Cached == null)
                    Cached = base.Instance;
                return Cached;
            }
        }

        public static bool Exists()
        {
            // True when any binding for T exists.
            return SingletonKernel.Instance.GetBindings(typeof (T)).Any();
        }
    }
}
