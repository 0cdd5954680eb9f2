using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Regions;
using TransferManager.Computers.AddedComputers;
using TransferManager.Computers.Views;
using TransferManager.Infrastructure;

namespace TransferManager.Computers
{
    /// <summary>
    /// Prism module that shares one AddedComputerCollection across the module and puts the computer
    /// list view into the computer list region.
    /// </summary>
    public class ComputersModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly RegionManager _regionManager;

        public ComputersModule(IUnityContainer container, RegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            // register AddedComputerCollection as a singleton so each time we Resolve it from the container, we'll always get the same instance 
            AddedComputerCollection addedComputerCollection = _container.Resolve<AddedComputerCollection>();
            // The instance resolved just above becomes the container-held singleton, so the popup
            // and the list resolve the same collection.
            _container.RegisterInstance<AddedComputerCollection>(addedComputerCollection, new ContainerControlledLifetimeManager());

            // Register the ComputerListView for injection into the computer list region 
            _regionManager.RegisterViewWithRegion(RegionNames.ComputerListRegion, () => _container.Resolve<ComputerListView>());
        }
    }
}
