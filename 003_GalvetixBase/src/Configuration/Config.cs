using System.Configuration;

namespace Galvetix.Base.Configuration
{
    /// <summary>
    /// Reads the library's settings from the application's configuration file.
    /// </summary>
    public static class Config
    {
        public const string NInjectAssembliesSectionName = "ninjectAssemblies";

        /// <summary>
        /// The assemblies whose Ninject modules the kernel loads, or null when the section is not
        /// configured:
        /// &lt;section name="ninjectAssemblies" type="Galvetix.Base.Configuration.NInjectAssembliesSection, Galvetix.Base" /&gt;
        /// ... &lt;ninjectAssemblies&gt;&lt;add pattern="App.*.dll" /&gt;&lt;/ninjectAssemblies&gt;
        /// </summary>
        public static NInjectAssemblyCollection GetNInjectAssemblies()
        {
            var section = ConfigurationManager.GetSection(NInjectAssembliesSectionName) as NInjectAssembliesSection;
            return section == null ? null : section.Assemblies;
        }
    }

    public class NInjectAssembliesSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public NInjectAssemblyCollection Assemblies
        {
            get { return (NInjectAssemblyCollection)base[""]; }
        }
    }

    [ConfigurationCollection(typeof(NInjectAssemblyElement))]
    public class NInjectAssemblyCollection : ConfigurationElementCollection
    {
        public NInjectAssemblyElement this[int index]
        {
            get { return (NInjectAssemblyElement)BaseGet(index); }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new NInjectAssemblyElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            var e = (NInjectAssemblyElement)element;
            return e.Path + "|" + e.Pattern;
        }
    }

    /// <summary>
    /// A file pattern of assemblies, in Path or, when Path is empty, in the application's folder.
    /// </summary>
    public class NInjectAssemblyElement : ConfigurationElement
    {
        [ConfigurationProperty("path", DefaultValue = "")]
        public string Path
        {
            get { return (string)this["path"]; }
        }

        [ConfigurationProperty("pattern", IsRequired = true)]
        public string Pattern
        {
            get { return (string)this["pattern"]; }
        }
    }
}
