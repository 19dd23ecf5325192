// Stand-in for Prism 4 (Microsoft.Practices.Prism.Modularity: modules, catalogue, initialization), written from this program's callers.
using System;
using System.Collections.Generic;
using CommonServiceLocator;

namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public class ModuleInfo
    {
        public string ModuleName { get; set; }

        /// <summary>The module class's assembly-qualified type name.</summary>
        public string ModuleType { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
        void AddModule(ModuleInfo moduleInfo);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules
        {
            get { return modules.AsReadOnly(); }
        }

        public void AddModule(ModuleInfo moduleInfo)
        {
            if (moduleInfo == null) throw new ArgumentNullException("moduleInfo");
            if (string.IsNullOrEmpty(moduleInfo.ModuleType)) throw new ArgumentException("The module has no type.", "moduleInfo");
            foreach (ModuleInfo known in modules)
                if (known.ModuleName == moduleInfo.ModuleName)
                    throw new InvalidOperationException("A module named '" + moduleInfo.ModuleName + "' is already in the catalogue.");
            modules.Add(moduleInfo);
        }
    }

    /// <summary>Creates each catalogued module through the service locator and initializes it, in catalogue order, once.</summary>
    public class ModuleManager
    {
        private readonly IModuleCatalog catalog;
        private readonly IServiceLocator serviceLocator;
        private readonly HashSet<ModuleInfo> initialized = new HashSet<ModuleInfo>();

        public ModuleManager(IModuleCatalog catalog, IServiceLocator serviceLocator)
        {
            if (catalog == null) throw new ArgumentNullException("catalog");
            if (serviceLocator == null) throw new ArgumentNullException("serviceLocator");
            this.catalog = catalog;
            this.serviceLocator = serviceLocator;
        }

        public void Run()
        {
            foreach (ModuleInfo moduleInfo in new List<ModuleInfo>(catalog.Modules))
            {
                if (!initialized.Add(moduleInfo)) continue;
                IModule module;
                try
                {
                    Type type = Type.GetType(moduleInfo.ModuleType, true);
                    module = (IModule)serviceLocator.GetInstance(type);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Module '" + moduleInfo.ModuleName + "' could not be created.", ex);
                }
                module.Initialize();
            }
        }
    }
}
