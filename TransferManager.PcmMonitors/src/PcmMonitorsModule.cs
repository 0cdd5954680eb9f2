using Unity;
using Unity.Lifetime;
using Prism.Events;
using Prism.Modularity;
using Elretra.Pcmover.ClientEngine;
using TransferManager.PcmMonitors.Computers;
using TransferManager.PcmMonitors.Transfers;
using TransferManager.Infrastructure;
using PCmover.Infrastructure;
using Elretra.Tools.Helpers;
using TransferManager.PcmMonitors;

namespace TransferManager.PcmMonitors
{
    /*
        Prism module that sets up instances of several classes used by PCmover Manager
           PcmMonitorCollection
           PriorTransferCollection
           TransferModelCollection
    */
    public class PcmMonitorsModule : IModule
    {
        private IUnityContainer _container;

        public PcmMonitorsModule(IUnityContainer container)
        {
            _container = container;
        }
        /// <summary>
        /// Runs once when Prism loads the module; the order of the steps below is the order the
        /// shared instances are created.
        /// </summary>
        public void Initialize()
        {
            // Read before anything resolves a monitor, so every endpoint created afterwards sees
            // the configured setting; when the setting is absent the current value is kept.
            SbAndTcpEndpoint.ServiceBusFirst = ConfigHelper.GetBoolSetting("serviceBusFirst", SbAndTcpEndpoint.ServiceBusFirst);

            // we create the PcmMonitorCollection here so that we can control it's order of creation within dependency injection so that all the monitors get created before the transfers and prior transfers, so the transfers can be attached to them. 
            PcmMonitorCollection pMC = _container.Resolve<PcmMonitorCollection>();
            // Registering the resolved instance makes the concrete type and the interface share
            // one object; resolving either type separately would create a second collection.
            _container.RegisterInstance<PcmMonitorCollection>(pMC, new ContainerControlledLifetimeManager());

            _container.RegisterInstance<IPcmMonitorCollection>(pMC, new ContainerControlledLifetimeManager());
            // we create the TransferCollection here so that we can control it's order of creation within dependency injection so that all the monitors get created before the transfers and prior transfers, so the transfers can be attached to them. 
            TransferModelCollection tmc = _container.Resolve<TransferModelCollection>();
            // Resolved after the monitor collection is registered, so its dependencies receive the
            // existing monitors.
            _container.RegisterInstance<TransferModelCollection>(tmc, new ContainerControlledLifetimeManager());
            _container.RegisterInstance<ITransferCollection>(tmc, new ContainerControlledLifetimeManager());

            // Created last: its constructor loads the saved history and subscribes to transfer
            // start and end events, which are then handled as transfers are published.
            PriorTransferCollection prop = _container.Resolve<PriorTransferCollection>();
            _container.RegisterInstance<PriorTransferCollection>(prop, new ContainerControlledLifetimeManager());
        }

    }
}
