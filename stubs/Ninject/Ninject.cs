// Stand-in for the Ninject dependency-injection library: only the members Galvetix.Base uses; not the vendor's code.
// It really resolves what is bound: self, type, open-generic and method bindings, transient, singleton and
// callback scopes, named bindings, constructor injection, and modules loaded from assemblies by file pattern.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ninject.Activation;
using Ninject.Activation.Caching;
using Ninject.Components;
using Ninject.Modules;
using Ninject.Planning.Bindings;

namespace Ninject
{
    public class StandardKernel
    {
        private readonly List<IBinding> _bindings = new List<IBinding>();
        private readonly HashSet<Type> _loadedModules = new HashSet<Type>();
        private readonly Cache _cache = new Cache();

        public StandardKernel()
        {
            Components = new ComponentContainer(_cache);
        }

        public IComponentContainer Components { get; private set; }

        internal void AddBinding(IBinding binding)
        {
            lock (_bindings) _bindings.Add(binding);
        }

        /// <summary>
        /// Loads every module type found in the assemblies whose files match the patterns
        /// (e.g. "C:\app\App.*.dll"); a module type already loaded is not loaded again.
        /// </summary>
        public void Load(IEnumerable<string> filePatterns)
        {
            foreach (var pattern in filePatterns)
            {
                var dir = Path.GetDirectoryName(pattern);
                if (string.IsNullOrEmpty(dir)) dir = Directory.GetCurrentDirectory();
                if (!Directory.Exists(dir)) continue;

                foreach (var file in Directory.GetFiles(dir, Path.GetFileName(pattern)))
                {
                    foreach (var type in LoadAssembly(file).GetTypes())
                    {
                        if (!typeof(NinjectModule).IsAssignableFrom(type) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                            continue;
                        if (!_loadedModules.Add(type)) continue;
                        ((NinjectModule)Activator.CreateInstance(type)).OnLoad(this);
                    }
                }
            }
        }

        private static Assembly LoadAssembly(string file)
        {
            // An assembly already loaded under the same name is reused, so its types stay the same types.
            var name = AssemblyName.GetAssemblyName(file);
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == name.FullName);
            return loaded ?? Assembly.LoadFrom(file);
        }

        /// <summary>
        /// Bindings for the service itself, and for its open generic definition when it is a constructed generic.
        /// </summary>
        public IEnumerable<IBinding> GetBindings(Type service)
        {
            lock (_bindings)
            {
                var open = service.IsGenericType ? service.GetGenericTypeDefinition() : null;
                return _bindings.Where(b => b.Service == service || (open != null && b.Service == open)).ToArray();
            }
        }

        public T Get<T>()
        {
            return (T)Resolve(typeof(T), null, true);
        }

        public T Get<T>(string name)
        {
            return (T)Resolve(typeof(T), name, true);
        }

        public object Get(Type service)
        {
            return Resolve(service, null, true);
        }

        public T TryGet<T>(string name)
        {
            var instance = Resolve(typeof(T), name, false);
            return instance == null ? default(T) : (T)instance;
        }

        private object Resolve(Type service, string name, bool throwIfNone)
        {
            // Without a name only unnamed bindings match; with a name only bindings of that name.
            var matching = GetBindings(service).Where(b => b.Name == name).ToList();
            if (matching.Count == 0)
            {
                if (!throwIfNone) return null;
                throw new InvalidOperationException(string.Format("Error activating {0}{1}: no matching bindings are available.",
                    service.FullName, name == null ? "" : " named '" + name + "'"));
            }
            if (matching.Count > 1)
                throw new InvalidOperationException(string.Format("Error activating {0}: more than one matching bindings are available.", service.FullName));

            var binding = (Binding)matching[0];
            var context = new Context(this, service);
            var scope = binding.ScopeCallback == null ? null : binding.ScopeCallback(context);
            if (scope == null) return binding.Provide(context);

            return _cache.GetOrAdd(scope, binding, service, () => binding.Provide(context));
        }

        /// <summary>
        /// Builds the type through its public constructor with the most parameters, each resolved from the kernel.
        /// </summary>
        internal object Create(Type type)
        {
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null)
                throw new InvalidOperationException(string.Format("Error activating {0}: no public constructor.", type.FullName));
            var args = ctor.GetParameters().Select(p => Get(p.ParameterType)).ToArray();
            return ctor.Invoke(args);
        }
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
        StandardKernel Kernel { get; }
        Type Service { get; }
    }

    internal class Context : IContext
    {
        public Context(StandardKernel kernel, Type service)
        {
            Kernel = kernel;
            Service = service;
        }

        public StandardKernel Kernel { get; private set; }
        public Type Service { get; private set; }
    }
}

namespace Ninject.Activation.Caching
{
    public interface ICache
    {
        /// <summary>
        /// Drops every instance cached for the scope object.
        /// </summary>
        void Clear(object scope);
    }

    internal class Cache : ICache
    {
        private readonly Dictionary<object, Dictionary<Tuple<IBinding, Type>, object>> _entries =
            new Dictionary<object, Dictionary<Tuple<IBinding, Type>, object>>(new ReferenceComparer());

        public object GetOrAdd(object scope, IBinding binding, Type service, Func<object> create)
        {
            lock (_entries)
            {
                Dictionary<Tuple<IBinding, Type>, object> perScope;
                if (!_entries.TryGetValue(scope, out perScope))
                    _entries[scope] = perScope = new Dictionary<Tuple<IBinding, Type>, object>();

                var key = Tuple.Create(binding, service);
                object instance;
                if (!perScope.TryGetValue(key, out instance))
                    perScope[key] = instance = create();
                return instance;
            }
        }

        public void Clear(object scope)
        {
            lock (_entries) _entries.Remove(scope);
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
            public int GetHashCode(object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
        }
    }
}

namespace Ninject.Components
{
    public interface IComponentContainer
    {
        T Get<T>();
    }

    internal class ComponentContainer : IComponentContainer
    {
        private readonly object[] _components;

        public ComponentContainer(params object[] components)
        {
            _components = components;
        }

        public T Get<T>()
        {
            var component = _components.OfType<T>().FirstOrDefault();
            if (component == null)
                throw new NotSupportedException("No component of type " + typeof(T).FullName);
            return component;
        }
    }
}

namespace Ninject.Planning.Bindings
{
    public interface IBinding
    {
        Type Service { get; }
        string Name { get; }
    }

    internal class Binding : IBinding
    {
        public Binding(Type service)
        {
            Service = service;
        }

        public Type Service { get; private set; }
        public string Name { get; set; }

        /// <summary>
        /// Gives the instance for a request; for an open generic service the target is closed with the requested arguments.
        /// </summary>
        public Func<IContext, object> Provide { get; set; }

        /// <summary>
        /// Null, or a callback returning null, means transient.
        /// </summary>
        public Func<IContext, object> ScopeCallback { get; set; }
    }
}
