// Stand-in for the Ninject dependency-injection library: only the members Galvetix.Base uses; not the vendor's code.
using System;
using Ninject.Activation;
using Ninject.Planning.Bindings;
using Ninject.Syntax;

namespace Ninject.Syntax
{
    public interface IBindingInSyntax<T>
    {
        IBindingNamedWithOrOnSyntax<T> InScope(Func<IContext, object> scope);
    }

    public interface IBindingNamedWithOrOnSyntax<T>
    {
        /// <summary>
        /// In Ninject, Named returns IBindingWithOrOnSyntax&lt;T&gt;. This stub returns the builder
        /// itself, so To, InScope or Named can follow Named here, which Ninject's syntax does not
        /// allow.
        /// </summary>
        BindingBuilder<T> Named(string name);
    }

    /// <summary>What Bind returns: the target of the binding is chosen, then its scope and name.</summary>
    public class BindingBuilder<T> : IBindingInSyntax<T>, IBindingNamedWithOrOnSyntax<T>
    {
        private readonly Binding _binding;

        internal BindingBuilder(Binding binding)
        {
            _binding = binding;
        }

        public BindingBuilder<T> ToSelf()
        {
            return To(_binding.Service);
        }

        public BindingBuilder<T> To<TImplementation>() where TImplementation : T
        {
            return To(typeof(TImplementation));
        }

        public BindingBuilder<T> To(Type implementation)
        {
            _binding.Provide = c => c.Kernel.Create(implementation.IsGenericTypeDefinition
                ? implementation.MakeGenericType(c.Service.GetGenericArguments())
                : implementation);
            return this;
        }

        public BindingBuilder<T> ToMethod(Func<IContext, T> method)
        {
            _binding.Provide = c => method(c);
            return this;
        }

        public IBindingNamedWithOrOnSyntax<T> InScope(Func<IContext, object> scope)
        {
            _binding.ScopeCallback = scope;
            return this;
        }

        public IBindingNamedWithOrOnSyntax<T> InTransientScope()
        {
            _binding.ScopeCallback = null;
            return this;
        }

        public IBindingNamedWithOrOnSyntax<T> InSingletonScope()
        {
            return InScope(c => c.Kernel);
        }

        public BindingBuilder<T> Named(string name)
        {
            _binding.Name = name;
            return this;
        }
    }
}

namespace Ninject.Modules
{
    public abstract class NinjectModule
    {
        private StandardKernel _kernel;

        public abstract void Load();

        internal void OnLoad(StandardKernel kernel)
        {
            _kernel = kernel;
            Load();
        }

        public BindingBuilder<T> Bind<T>()
        {
            return new BindingBuilder<T>(NewBinding(typeof(T)));
        }

        public BindingBuilder<object> Bind(Type service)
        {
            return new BindingBuilder<object>(NewBinding(service));
        }

        private Binding NewBinding(Type service)
        {
            var binding = new Binding(service);
            _kernel.AddBinding(binding);
            return binding;
        }
    }
}
