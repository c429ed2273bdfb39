/*
 * Resolves objects through the shared SingletonKernel, using the unnamed binding when an instance
 * name is null or empty, and reports whether bindings exist; scope calls are handed to
 * ServiceScope.
 */
using System;
using System.Linq;
using log4net;
using Galvetix.Base.Ninject;
using Galvetix.Base.Utils;
using Ninject;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Singleton
{
    public class ObjectProvider : IObjectProvider
    {
        #region Methods

        protected T GetInstanceInt<T>(string name)
        {
            return SingletonKernel.Instance.Get<T>(name);
        }

        protected T GetInstanceInt<T>()
        {
            return SingletonKernel.Instance.Get<T>();
        }

        public T GetInstance<T>()
        {
            return GetInstanceInt<T>();
        }

        public T GetInstance<T>(string instanceName)
        {
            if (instanceName.IsNullOrEmpty())
                return GetInstanceInt<T>();

            return GetInstanceInt<T>(instanceName);
        }

        object IObjectProvider.GetInstance(Type type)
        {
            return GetInstance(type);
        }

        public bool Exists<T>()
        {
            return Exists(typeof(T));
        }

        public bool Exists(Type type)
        {
            // Checks only for registered bindings, so nothing is created.
            return SingletonKernel.Instance.GetBindings(type).Any();
        }

        public bool Exists<T>(string instanceName)
        {
            if (instanceName.IsNullOrEmpty())
                return Exists<T>();

            // Unlike the type check, this asks the kernel to resolve the named instance, so it can
            // create one; the result is true when the kernel returns a non-null object.
            return SingletonKernel.Instance.TryGet<T>(instanceName) != null;
        }

        public void EndScope()
        {
            ServiceScope.EndChildScope();
        }

        public void NewScope()
        {
            ServiceScope.NewChildScope();
        }

        public static object GetInstance(Type type)
        {
            return SingletonKernel.Instance.Get(type);
        }

        #endregion
    }
}
