// Stand-in for Prism 4 (Microsoft.Practices.Prism.Modularity: modules and their catalogue), written from this program's callers.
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

    /// <summary>The bootstrapper initializes the added modules in the order they were added.</summary>
    public interface IModuleCatalog
    {
        void AddModule(ModuleInfo moduleInfo);
    }
}
