using Prism.Modularity;
using Prism.Regions;
using TransferManager.Infrastructure;
using TransferManager.PcmDetail.Views;
using Unity;

namespace TransferManager.PcmDetail
{
    /// <summary>
    /// Prism module that puts the computer detail view into the shell's detail pane.
    /// </summary>
    public class PcmDetailModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        public PcmDetailModule(IUnityContainer container, IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            _regionManager.RegisterViewWithRegion(RegionNames.PcmDetailRegion, () => _container.Resolve<PcmDetailView>());
        }
    }
}
