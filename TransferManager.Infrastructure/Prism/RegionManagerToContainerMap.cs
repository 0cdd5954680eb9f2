using System.Collections.Generic;
using Elretra.Tools.Helpers;
using Prism.Regions;
using Unity;

namespace TransferManager.Infrastructure.Prism
{
    /// <summary>
    /// The container of each transfer session's region manager, so that the regions of a session
    /// are built from its own container; a region manager not mapped is the program's.
    /// </summary>
    public class RegionManagerToContainerMap
    {
        private readonly Dictionary<IRegionManager, IUnityContainer> _containers = new Dictionary<IRegionManager, IUnityContainer>();
        private readonly IUnityContainer _container;
        private readonly LlTraceSource _ts;

        /// <summary> The map of the program's <paramref name="container"/>; it becomes <see cref="Current"/>. </summary>
        public RegionManagerToContainerMap(IUnityContainer container, LlTraceSource ts)
        {
            _container = container;
            _ts = ts;
            Current = this;
        }

        public static RegionManagerToContainerMap Current { get; private set; }

        public void Add(IRegionManager regionManager, IUnityContainer container)
        {
            lock (_containers)
            {
                _containers[regionManager] = container;
            }
            _ts?.TraceCaller($"{_containers.Count} session region managers");
        }

        public void Remove(IRegionManager regionManager)
        {
            lock (_containers)
            {
                _containers.Remove(regionManager);
            }
        }

        /// <summary> The container of the region manager; the program's when it is not mapped. </summary>
        public IUnityContainer GetContainer(IRegionManager regionManager)
        {
            lock (_containers)
            {
                return regionManager != null && _containers.TryGetValue(regionManager, out var container) ? container : _container;
            }
        }
    }
}
