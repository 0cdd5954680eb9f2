/*
 * Prism module that registers PcmoverWcf as the container-wide IPcmoverWcf during Initialize. When
 * the configuration asks for a mock, nothing is registered here.
 */
using Unity;
using Unity.Lifetime;
using Prism.Events;
using Prism.Modularity;
using Prism.Unity;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    public class ServicesModule : IModule
    {
        private ITransferManagerConfiguration _config;
        private IUnityContainer _container;
        public ServicesModule(IUnityContainer container, ITransferManagerConfiguration config)
        {
            _container = container;
            _config = config;
        }

        public void Initialize()
        {
            // Here if we are going to have different implementations depending on the environment.
            if (!_config.UseMock)
            {
                // A container-controlled lifetime makes this a single shared instance, so only one
                // discovery thread and one set of listeners run.
                _container.RegisterType<IPcmoverWcf, PcmoverWcf>(new ContainerControlledLifetimeManager());
            }
        }
    }
}
