// Stand-in for Prism 6 (Prism.Wpf), which no registry serves: only the members the tree calls.
using System;
using System.Collections.Generic;

namespace Prism.Modularity
{
    /// <summary> One module of a catalog, named by its type. </summary>
    public class ModuleInfo
    {
        public string ModuleName { get; set; }

        /// <summary> The assembly-qualified name of the module's type, "Namespace.Type,Assembly"; the type is loaded only when modules initialize. </summary>
        public string ModuleType { get; set; }
    }

    /// <summary> The modules a program loads, in the order they initialize. </summary>
    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }

        void AddModule(ModuleInfo moduleInfo);
    }

    /// <summary> A catalog filled in code. </summary>
    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules => _modules;

        public void AddModule(ModuleInfo moduleInfo)
        {
            _modules.Add(moduleInfo ?? throw new ArgumentNullException(nameof(moduleInfo)));
        }

        /// <summary> Adds a module by its type. </summary>
        public ModuleCatalog AddModule(Type moduleType)
        {
            AddModule(new ModuleInfo { ModuleName = moduleType.Name, ModuleType = moduleType.AssemblyQualifiedName });
            return this;
        }
    }
}
