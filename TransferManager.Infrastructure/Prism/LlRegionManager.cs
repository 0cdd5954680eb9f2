using Prism.Regions;
using Unity;

namespace TransferManager.Infrastructure.Prism
{
    /// <summary>
    /// A region manager that knows the container it belongs to: the program's, or a transfer
    /// session's.
    /// </summary>
    public class LlRegionManager : RegionManager
    {
        public LlRegionManager(IUnityContainer container)
        {
            Container = container;
        }

        public IUnityContainer Container { get; }
    }
}
