/*
 * Supplies the object that Ninject's InServiceScope bindings are cached against. In web mode this
 * is the current HttpContext; in service mode it is the innermost scope of a per-thread chain of
 * ScopeKeeper objects. Service code opens and closes main and child scopes through ServiceScope,
 * and ending a scope clears the kernel cache for that scope object. Web mode is the default.
 * ConfigureForService must be called before any scope method, and otherwise those methods throw.
 */
using System;
using Galvetix.Base.Singleton;
using Ninject;
using Ninject.Activation.Caching;
using Ninject.Components;
using Ninject.Syntax;
using HttpContext = System.Web.HttpContext;

namespace Galvetix.Base.Ninject
{
    public static class ServiceScope
    {
        /// <summary>
        /// Each thread has its own chain, created lazily on first use, while _useWeb below is
        /// shared by all threads.
        /// </summary>
        [ThreadStatic]
        private static ScopeKeeper _scopeObject;

        private static bool _useWeb = true;

        private static ScopeKeeper ScopeObjectInt
        {
            get
            {
                if (_scopeObject == null) _scopeObject = new ScopeKeeper();
                return _scopeObject;
            }
        }

        public static object ScopeObject
        {
            get
            {
                if (_useWeb)
                    return HttpContext.Current;
                return ScopeObjectInt.ScopeObject;
            }
        }

        /// <summary>
        /// Ends the thread's current main scope and starts a new one; EndScope does the same. If
        /// child scopes are still open, EndMainScope throws before the assignment, so the old scope
        /// stays in place.
        /// </summary>
        public static void NewScope()
        {
            CheckForNotWeb();
            if (_scopeObject != null) _scopeObject.EndMainScope();
            _scopeObject = new ScopeKeeper();
        }

        public static void EndScope()
        {
            CheckForNotWeb();
            if (_scopeObject != null) _scopeObject.EndMainScope();
            _scopeObject = new ScopeKeeper();
        }

        internal static void NewChildScope()
        {
            CheckForNotWeb();
            ScopeObjectInt.NewChildScope();
        }

        internal static void EndChildScope()
        {
            CheckForNotWeb();
            ScopeObjectInt.EndChildScope();
        }

        public static void ConfigureForWeb()
        {
            _useWeb = true;
        }

        public static void ConfigureForService()
        {
            _useWeb = false;
        }

        private static void CheckForNotWeb()
        {
            if (_useWeb)
                throw new ApplicationException("Can not init new scope because the ServiceScope is configured for the Web Application");
        }
    }

    /// <summary>
    /// One node of a chain such as main -&gt; child -&gt; grandchild; only the last node acts as
    /// the scope object.
    /// </summary>
    internal class ScopeKeeper
    {
        private ScopeKeeper _child = null;

        public ScopeKeeper ScopeObject
        {
            get
            {
                if (_child != null) return _child.ScopeObject;
                return this;
            }
        }

        /// <summary>
        /// Appends a child below the innermost scope, so child scopes nest.
        /// </summary>
        public void NewChildScope()
        {
            ScopeObject._child = new ScopeKeeper();
        }

        /// <summary>
        /// For example, with main -&gt; A -&gt; B, GetLastParent returns A, B's cached instances
        /// are cleared, and A becomes the innermost scope again. With no child open it throws.
        /// </summary>
        public void EndChildScope()
        {
            var p = GetLastParent();
            if (p._child == null) throw new ApplicationException("Can not end a child scope because there is no active child scopes");
            SingletonKernel.Instance.Components.Get<ICache>().Clear(p._child);
            p._child = null;
        }

        private ScopeKeeper GetLastParent()
        {
            var last = _child;
            if (last != null && last._child != null) return last.GetLastParent();
            return this;
        }

        public void EndMainScope()
        {
            if (_child != null) throw new ApplicationException("Main scope contains unfinished child scopes");
            SingletonKernel.Instance.Components.Get<ICache>().Clear(this);
        }

    }

    public static class ServiceScopingExtention
    {
        /// <summary>
        /// Instances of the binding are shared for as long as ServiceScope.ScopeObject returns the
        /// same object. That is one HTTP request in web mode and one innermost service scope
        /// otherwise.
        /// </summary>
        public static IBindingNamedWithOrOnSyntax<T> InServiceScope<T>(this IBindingInSyntax<T> parent)
        {
            return parent.InScope(OperationScopeCallback);
        }

        private static object OperationScopeCallback(global::Ninject.Activation.IContext context)
        {
            return ServiceScope.ScopeObject;
        }
    }
}
