/*
 * Registers the base library's services with Ninject: a generic object provider, a single log
 * manager, the business assertor, and a request store kept per service scope. Loading the module
 * also calls AppObjectProvider.Init each time it runs.
 */
using Galvetix.Base.Exceptions;
using Galvetix.Base.Logging;
using Galvetix.Base.Ninject;
using Galvetix.Base.Singleton;
using Galvetix.Base.Store;
using Ninject.Modules;

namespace Galvetix.Base
{
    public class NinjectModulesForBase : NinjectModule
    {
        public override void Load()
        {
            _bindObjectProvider();
            _bindLog();
            _bindAssertors();
            _bindStore();
        }

        private void _bindStore()
        {
            Bind<RequestStore>().ToSelf().InServiceScope();
        }

        private void _bindObjectProvider()
        {
            AppObjectProvider.Init(new ObjectProvider());
            Bind(typeof(IObjectProvider<>)).To(typeof(ObjectProvider<>)).InTransientScope();
        }

        private void _bindLog()
        {
            Bind<ILogManager>().To<LogManager>().InSingletonScope();
        }

        private void _bindAssertors()
        {
            // Each resolution returns whatever BusinessAssertor.Assert holds at that moment,
            // rather than constructing an object.
            Bind<IAssert>().ToMethod(c => BusinessAssertor.Assert).InTransientScope();
        }
    }
}
