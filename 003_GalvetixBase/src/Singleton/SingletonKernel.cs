/*
 * Builds one Ninject kernel for the process on first access to Instance and loads its modules from
 * assembly file patterns listed in configuration. The kernel is filled while it is held in
 * _loading and is assigned to the volatile _instance only after loading ends, so other threads get
 * past the unlocked check only once the kernel is complete. The lock and second null check ensure
 * that only one thread builds it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ninject;
using Galvetix.Base.Configuration;
using Galvetix.Base.Utils;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Singleton
{
    /// <summary>
    /// Ninject Standard Kernel wrapper to work as Singleton instance
    /// </summary>
    public class SingletonKernel : StandardKernel
    {
        #region Fields

        private static readonly object SyncRoot = new object();
        private static volatile SingletonKernel _instance;
        private static SingletonKernel _loading;

        #endregion

        private SingletonKernel()
        {
            // nothing
        }

        #region Methods

        public static SingletonKernel Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _loading = new SingletonKernel();
                            // Load works on _loading because _instance is still null at this
                            // point.
                            Load();
                            _instance = _loading;
                            _loading = null;
                        }
                    }
                }

                return _instance;
            }
        }

        private static void Load()
        {
            // A set RelativeSearchPath, as in a domain with a private probing path, takes
            // precedence over BaseDirectory as the default folder.
            if(String.IsNullOrEmpty(AppDomain.CurrentDomain.RelativeSearchPath))
            {
                _loading.Load(GetAssembiesPath(AppDomain.CurrentDomain.BaseDirectory));
            }
            else
            {
                _loading.Load(GetAssembiesPath(AppDomain.CurrentDomain.RelativeSearchPath));
            }
        }

        private static IEnumerable<string> GetAssembiesPath(string baseDirectory)
        {
            var lstAssemblies = new List<string>();

            var assembliesCollection = Config.GetNInjectAssemblies();

            // With no configured entries the list is empty and the kernel loads no modules.
            if (assembliesCollection != null)
            {
                for (var i = 0; i < assembliesCollection.Count; i++)
                {
                    var assemblyElement = assembliesCollection[i];

                    var tmpPath = assemblyElement.Path;

                    // An entry without a Path uses the default folder; for example, an empty Path
                    // with Pattern "*.dll" gives the default folder combined with "*.dll".
                    if (tmpPath.IsNullOrEmpty())
                    {
                        tmpPath = baseDirectory;
                    }

                    tmpPath = Path.Combine(tmpPath, assemblyElement.Pattern);

                    lstAssemblies.Add(tmpPath);
                }
            }

            return lstAssemblies.ToArray();
        }

        #endregion
    }
}
