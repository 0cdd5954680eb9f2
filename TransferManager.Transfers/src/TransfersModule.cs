/*
 * Prism module whose Initialize registers two views with named regions: TransferListView with the
 * transfer list region and PriorTransferListView with the history region. Each view is resolved
 * from the Unity container through a factory. The configuration argument is accepted but not kept.
 */
using Unity;
using Prism.Modularity;
using Prism.Regions;
using TransferManager.Infrastructure;
using TransferManager.Transfers.Views;

namespace TransferManager.Transfers
{
    public class TransfersModule : IModule
    {
        private IUnityContainer _container;
        private RegionManager _regionManager;

        public TransfersModule(IUnityContainer container, RegionManager regionManager, ITransferManagerConfiguration config)
        {
            _container = container;
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            _regionManager.RegisterViewWithRegion(RegionNames.TransferListRegion,
                () => _container.Resolve<TransferListView>());
            _regionManager.RegisterViewWithRegion(RegionNames.TransferHistoryListRegion,
                () => _container.Resolve<PriorTransferListView>());
        }
    }
}
