// Stand-in for the Ninject dependency-injection library: only the members Galvetix.Base uses; not the vendor's code.
using System;
using Ninject.Activation;
using Ninject.Planning.Bindings;
using Ninject.Syntax;

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> ToSelf();
        IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingWhenInNamedWithOrOnSyntax<T> To(Type implementation);
        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
    }

    public interface IBindingInSyntax<T>
    {
        IBindingNamedWithOrOnSyntax<T> InScope(Func<IContext, object> scope);
        IBindingNamedWithOrOnSyntax<T> InTransientScope();
        IBindingNamedWithOrOnSyntax<T> InSingletonScope();
    }

    public interface IBindingNamedWithOrOnSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> Named(string name);
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T> : IBindingInSyntax<T>, IBindingNamedWithOrOnSyntax<T>
    {
    }

    internal class BindingBuilder<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private readonly Binding _binding;

        public BindingBuilder(Binding binding)
        {
            _binding = binding;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToSelf()
        {
            return To(_binding.Service);
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T
        {
            return To(typeof(TImplementation));
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> To(Type implementation)
        {
            _binding.Provide = c => c.Kernel.Create(implementation.IsGenericTypeDefinition
                ? implementation.MakeGenericType(c.Service.GetGenericArguments())
                : implementation);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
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

        public IBindingWhenInNamedWithOrOnSyntax<T> Named(string name)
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
        public StandardKernel Kernel { get; private set; }

        public abstract void Load();

        internal void OnLoad(StandardKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            return new BindingBuilder<T>(NewBinding(typeof(T)));
        }

        public IBindingToSyntax<object> Bind(Type service)
        {
            return new BindingBuilder<object>(NewBinding(service));
        }

        private Binding NewBinding(Type service)
        {
            var binding = new Binding(service);
            Kernel.AddBinding(binding);
            return binding;
        }
    }
}
