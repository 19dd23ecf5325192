using System;
using System.IO;
using System.Reflection;
using System.Windows;

using ComponentsWPF;
using DAQ.ViewModels;
using DAQ.Views;
using Infrastructure;
using Infrastructure.Commands;
using Infrastructure.Resources;
using LogicDAQ;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.UnityExtensions;
using Unity;
using Unity.Lifetime;
using CommonServiceLocator;
using Nini.Config;
using Infrastructure.Base;
using ScopeDAQ;
using ScopeLogicDAQ;

using System.Timers;
using VibroDAQ;

namespace DAQ
{
    /// <summary>
    /// Bootstrapper for creating and composing the container and shell
    /// </summary>
    class Bootstrapper : UnityBootstrapper
    {
        /// <summary>
        /// fills the module catalogue with the application modules
        /// overrides base.ConfigureModuleCatalog()
        /// </summary>
        protected override void ConfigureModuleCatalog()
        {
            //calls base method
            base.ConfigureModuleCatalog();

            //get module catalog
            IModuleCatalog catalog = ModuleCatalog;

            // Modules are referenced by type, so the shell must reference each module assembly.
            // The assembly-qualified name lets Prism load the type.
            Type temptype = typeof(ComponentsWPFModule);

            catalog.AddModule(new ModuleInfo { ModuleName = temptype.Name, ModuleType = temptype.AssemblyQualifiedName });

            temptype = typeof(LogicDAQModule);

            catalog.AddModule(new ModuleInfo { ModuleName = temptype.Name, ModuleType = temptype.AssemblyQualifiedName });

            temptype = typeof(ScopeDAQModule);
            
            
            catalog.AddModule(new ModuleInfo { ModuleName = temptype.Name, ModuleType = temptype.AssemblyQualifiedName });

            temptype = typeof(ScopeLogicDAQModule);

            catalog.AddModule(new ModuleInfo { ModuleName = temptype.Name, ModuleType = temptype.AssemblyQualifiedName });

            temptype = typeof(VibroDAQModule);

            catalog.AddModule(new ModuleInfo { ModuleName = temptype.Name, ModuleType = temptype.AssemblyQualifiedName });
        }

        /// <summary>
        /// read from Infrastructure registering base classes in the container
        /// implements ConfigureContainer, usually registers referenced types in module repository
        /// </summary>
        protected override void ConfigureContainer()
        {
            // Prism runs this before CreateShell, InitializeShell and InitializeModules, so these
            // registrations exist for every later step.
            base.ConfigureContainer();

            // Singletons: every resolve returns the same registry, which App.OnExit and the view
            // models read back.
            Container.RegisterType<DeviceModuleRegistry>(new ContainerControlledLifetimeManager());
            
            Container.RegisterType<GlobalCommandsProxy>(new ContainerControlledLifetimeManager());
            Container.RegisterType<DeviceInfoRegistry>(new ContainerControlledLifetimeManager());
            Container.RegisterType<CoordinatorRegistry>(new ContainerControlledLifetimeManager());
            // Replaced by the file-backed instance registered in InitializeShell, before any
            // module initializes.
            Container.RegisterType<IniConfigSource>(new ContainerControlledLifetimeManager());

            Container.RegisterType<SensorDB>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// retrieves main UI shell window from Unity container (just a shell, no module recognition included)
        /// overrides base.CreateShell
        /// </summary>
        /// <returns>ShellView</returns>
        protected override DependencyObject CreateShell()
        {
            return Container.Resolve<ShellView>();
        }

        /// <summary>
        /// actually reads from external file and fills module container with configuration from there
        /// overrides base.InitializeShell()
        /// </summary>
        protected override void InitializeShell()
        {
            //baseclass method invocation
            base.InitializeShell();

            // If APPDATA is unset, null concatenates as empty and the path becomes rooted on the
            // current drive.
            string path = Environment.GetEnvironmentVariable("APPDATA") + "\\JALRELIX\\DAQ\\";

            ViewModelCoordinatorBase.CommonDataSubpath = path;
            ViewModelCoordinatorBase.CommonPersistentDataSubpath = path + "Persistent\\";

            //assuring storage folder presence
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            if(!Directory.Exists(ViewModelCoordinatorBase.CommonPersistentDataSubpath))
                Directory.CreateDirectory(ViewModelCoordinatorBase.CommonPersistentDataSubpath);

            // The ini file is named after the executable. A new file gets an empty ShellView
            // section so App.OnExit finds it.
            string filepath = path + Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location) + ".ini";
            if (!File.Exists(filepath))
            {
                IniConfigSource config = new IniConfigSource();
                config.AddConfig("ShellView");
                config.Save(filepath);
            }

            //Load IniConfig for this shell
            Container.RegisterInstance(typeof(IniConfigSource), new IniConfigSource(filepath));

            //MAIN WINDOW
            //Set a reference to the created shell view in the Application object////

            Application.Current.MainWindow = (Window)Shell;
            // The window is shown before the modules initialize.
            Application.Current.MainWindow.Show();
        }

        /// <summary>
        /// populates modules registry with module info: one new module=new record
        /// as a result, initial state
        /// =modules catalog filled calling ConfigureModuleCatalog plus Modules themselves
        /// overrides UnityBootstrapper.InitializeModules() to accomplish Modules initialization through calling its base method
        /// </summary>
        protected override void InitializeModules()
        {
            // Created before module initialization so the single instance already exists while the
            // modules run.
            Container.Resolve<DeviceModuleRegistry>();

            // DeviceInfoRegistry is resolved only after this, once all device modules are
            // initialized.
            base.InitializeModules();

            //after all device modules have been found, we can fill DeviceInfoRegistry 4 the first run
            Container.Resolve<DeviceInfoRegistry>();

            //after all device modules have been initialized, and settings and registries are in place
            //possible to proceed further
            MainArenaCoordinator coordinator = new MainArenaCoordinator();

            //populate main menu view with buttons created in modules
            IRegionManager regionManager = Container.Resolve<IRegionManager>();
      
			// Registered last, once both registries and the coordinator exist.
			regionManager.RegisterViewWithRegion("MainMenuRegionName", typeof(MainMenuView));
		}
	}
}
