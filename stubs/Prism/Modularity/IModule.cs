// Stand-in for Prism 6 (Prism.Wpf), which no registry serves: only the members the tree calls.
namespace Prism.Modularity
{
    /// <summary> A module: built from the container, then initialized once by the bootstrapper. </summary>
    public interface IModule
    {
        void Initialize();
    }
}
