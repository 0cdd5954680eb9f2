/*
 * Exposes the PCmover part of an already open unified connection as a monitor manager. The
 * constructor receives an interface that belongs to the unified connection, so connecting only
 * sets a flag and closing only unregisters callbacks; the channel itself is never closed here.
 */
using System.Threading.Tasks;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;

namespace TransferManager.PcmMonitors.Computers
{
    class PcmoverUnifiedMonitorManager : PcmoverMonitorManager
    {
        IPcmoverMonitor _monitorInterface;

        bool _hasConnection = false;

        protected override string MonitorName => "PCmover Unified Monitor";

        protected override EndpointAddress MonitorEndpoint => _mon.Model.Endpoints.UnifiedEndpoint;

        public override IPcmoverMonitor MonitorInterface => _monitorInterface;

        protected override bool HasConnection => _hasConnection;
        
        public PcmoverUnifiedMonitorManager(PcmMonitor mon, IPcmoverMonitor monitorInterface) : base(mon)
        {
            _monitorInterface = monitorInterface;
        }

        protected override void CloseConnection()
        {
            Elretra.Tools.Helpers.CodeHelper.trycatch(() =>
            {
                MonitorInterface?.ConfigureMonitorCallbacks(CallbackState.Unregister);
            });
            _hasConnection = false;
        }

        protected override Task<bool> Connect()
        {
            // Connect cannot fail here, so Update goes straight on to InitializeProperties.
            _hasConnection = true;
            return Task.FromResult(HasConnection);
        }
    }
}
