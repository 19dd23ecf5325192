// Stand-in for Prism 4 (Microsoft.Practices.Prism.UnityExtensions: the Unity bootstrapper), written from this program's callers.
using System;
using System.Collections.Generic;
using System.Windows;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    /// <summary>
    /// Run() builds the application: module catalogue, Unity container and its registrations,
    /// service locator, shell, then initializes the catalogued modules.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        private readonly ModuleList modules = new ModuleList();

        protected IModuleCatalog ModuleCatalog { get; set; }
        protected IUnityContainer Container { get; set; }
        protected DependencyObject Shell { get; set; }

        public void Run()
        {
            ModuleCatalog = modules;
            ConfigureModuleCatalog();

            Container = new UnityContainer();
            ConfigureContainer();

            // The regions the shell declares find their region manager through the locator.
            IServiceLocator locator = new UnityServiceLocatorAdapter(Container);
            ServiceLocator.SetLocatorProvider(() => locator);

            Shell = CreateShell();
            InitializeShell();

            InitializeModules();
        }

        protected virtual void ConfigureModuleCatalog()
        {
        }

        /// <summary>Registers the Prism services as singletons.</summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        /// <summary>Creates each catalogued module through the container and initializes it, in catalogue order.</summary>
        protected virtual void InitializeModules()
        {
            foreach (ModuleInfo moduleInfo in modules)
                ((IModule)Container.Resolve(Type.GetType(moduleInfo.ModuleType, true))).Initialize();
        }

        /// <summary>The module catalogue: the modules in the order they were added.</summary>
        private sealed class ModuleList : List<ModuleInfo>, IModuleCatalog
        {
            public void AddModule(ModuleInfo moduleInfo)
            {
                Add(moduleInfo);
            }
        }
    }

    /// <summary>The common service locator over a Unity container.</summary>
    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer container;

        public UnityServiceLocatorAdapter(IUnityContainer container)
        {
            if (container == null) throw new ArgumentNullException("container");
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return container.ResolveAll(serviceType);
        }
    }
}
