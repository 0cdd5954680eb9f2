/*
 * When the configuration enables simulation, registers MockPcmoverWcf as the container's
 * IPcmoverWcf.
 */
using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Unity;
using TransferManager.Infrastructure;
using TransferManager.MockServices;

namespace TransferManager.MockServices
{
    public class MockServicesModule : IModule
    {
        private ITransferManagerConfiguration _config;
        private IUnityContainer _container;

        public MockServicesModule(IUnityContainer container, ITransferManagerConfiguration config)
        {
            _container = container;
            _config = config;
        }

        public void Initialize()
        {
            if (_config.UseMock)
            {
                // The container-controlled lifetime shares one instance across resolves. This
                // instance is separate from the one MockPcmoverWcf.Create returns.
                _container.RegisterType<IPcmoverWcf, MockPcmoverWcf>(new ContainerControlledLifetimeManager());
            }
        }
    }
}
