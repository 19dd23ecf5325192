// Stand-in for Prism 4 (Microsoft.Practices.Prism.UnityExtensions: the Unity bootstrapper), written from this program's callers.
using System;
using System.Collections.Generic;
using System.Windows;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    /// <summary>
    /// Run() builds the application: logger, module catalogue, Unity container and its
    /// registrations, service locator, shell, then initializes the catalogued modules.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        protected ILoggerFacade Logger { get; set; }
        protected IModuleCatalog ModuleCatalog { get; set; }
        protected IUnityContainer Container { get; set; }
        protected DependencyObject Shell { get; set; }

        public void Run()
        {
            Logger = CreateLogger();
            if (Logger == null) throw new InvalidOperationException("CreateLogger returned no logger.");
            Log("Logger was created successfully.");

            Log("Creating module catalog.");
            ModuleCatalog = CreateModuleCatalog();
            if (ModuleCatalog == null) throw new InvalidOperationException("CreateModuleCatalog returned no catalog.");
            Log("Configuring module catalog.");
            ConfigureModuleCatalog();

            Log("Creating Unity container.");
            Container = CreateContainer();
            if (Container == null) throw new InvalidOperationException("CreateContainer returned no container.");
            Log("Configuring the Unity container.");
            ConfigureContainer();

            Log("Configuring ServiceLocator singleton.");
            ConfigureServiceLocator();

            Log("Creating the shell.");
            Shell = CreateShell();
            if (Shell != null)
            {
                Log("Setting the RegionManager.");
                RegionManager.SetRegionManager(Shell, Container.Resolve<IRegionManager>());
                Log("Updating Regions.");
                RegionManager.UpdateRegions();
                Log("Initializing the shell.");
                InitializeShell();
            }

            Log("Initializing modules.");
            InitializeModules();
            Log("Bootstrapper sequence completed.");
        }

        protected virtual ILoggerFacade CreateLogger()
        {
            return new TextLogger();
        }

        protected virtual IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }

        protected virtual void ConfigureModuleCatalog()
        {
        }

        protected virtual IUnityContainer CreateContainer()
        {
            return new UnityContainer();
        }

        /// <summary>Registers the logger, the catalogue, the locator adapter and the Prism services as singletons.</summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance<ILoggerFacade>(Logger);
            Container.RegisterInstance<IModuleCatalog>(ModuleCatalog);
            Container.RegisterType<IServiceLocator, UnityServiceLocatorAdapter>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ModuleManager>(new ContainerControlledLifetimeManager());
        }

        protected virtual void ConfigureServiceLocator()
        {
            IServiceLocator locator = Container.Resolve<IServiceLocator>();
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        protected virtual void InitializeModules()
        {
            Container.Resolve<ModuleManager>().Run();
        }

        private void Log(string message)
        {
            Logger.Log(message, Category.Debug, Priority.Low);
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
