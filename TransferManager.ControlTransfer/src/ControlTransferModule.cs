/*
 * A Prism module whose Initialize registers DriveTransfer with the injected Unity container as the
 * type it builds whenever IDriveTransfer is resolved.
 */
using Unity;
using Prism.Modularity;
using TransferManager.ControlTransfer.ViewModels;
using TransferManager.PcmMonitors.Transfers;

namespace TransferManager.ControlTransfer
{
    public class ControlTransferModule : IModule
    {
        private readonly IUnityContainer _container;

        public ControlTransferModule(IUnityContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
            _container.RegisterType<IDriveTransfer, DriveTransfer>();
        }
    }
}
