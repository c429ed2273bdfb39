/*
 * Holds one process-wide IObjectProvider set by Init and forwards resolution and scope calls to
 * it. Init must run first, because every other member throws ApplicationException while no
 * provider is set. A later Init replaces the provider.
 */
namespace Galvetix.Base.Singleton
{
    public static class AppObjectProvider
    {
        private static IObjectProvider instance;

        public static void Init(IObjectProvider instance)
        {
            AppObjectProvider.instance = instance;
        }

        public static IObjectProvider Instance
        {
            get
            {
                if (instance == null)
                    throw new System.ApplicationException("No AppObjectProvider initialized");

                return instance;
            }
        }

        public static T GetInstance<T>()
        {
            return Instance.GetInstance<T>();
        }

        public static T GetInstance<T>(string instanceName)
        {
            return Instance.GetInstance<T>(instanceName);
        }

        public static void NewScope()
        {
            Instance.NewScope();
        }

        public static void EndScope()
        {
            Instance.EndScope();
        }
    }
}
