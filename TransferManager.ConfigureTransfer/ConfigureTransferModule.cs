/*
 * Registers the transfer configuration view with its shell region when Prism initializes the
 * module. The constructor only stores the container and region manager that Initialize uses.
 */
using Prism.Modularity;
using Prism.Regions;
using TransferManager.ConfigureTransfer.Views;
using TransferManager.Infrastructure;
using Unity;

namespace TransferManager.ConfigureTransfer
{
    /// <summary>
    /// Prism module that puts the transfer configuration view into the shell's configure-transfer pane.
    /// </summary>
    public class ConfigureTransferModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        public ConfigureTransferModule(IUnityContainer container, IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            // Passing a factory rather than an instance lets the region manager create the view
            // when the region needs it, resolving it through Unity.
            _regionManager.RegisterViewWithRegion(RegionNames.ConfigureTransferRegion, () => _container.Resolve<ConfigureTransferView>());
        }
    }
}
