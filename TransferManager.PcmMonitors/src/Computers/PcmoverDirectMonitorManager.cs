/*
 * Connects to the PCmover monitor over its own WCF channel at the direct monitor endpoint, with a
 * callback that forwards monitor events to the shared event aggregator. The base class's Update
 * drives Connect and CloseConnection, and HasConnection depends only on whether the connection
 * object is set.
 */
using System.Threading.Tasks;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{
    class PcmoverDirectMonitorManager : PcmoverMonitorManager
    {
        /// <summary>
        /// Null whenever no direct channel is open; HasConnection and MonitorInterface are both
        /// derived from it.
        /// </summary>
        IPcmoverMonitorConnection _monitorConnection;

        protected override string MonitorName => "PCmover Direct Monitor";

        protected override EndpointAddress MonitorEndpoint => _mon.Model.Endpoints.PcmoverMonitorEndpoint;

        public override IPcmoverMonitor MonitorInterface => _monitorConnection?.MonitorInterface;

        protected override bool HasConnection => _monitorConnection != null;

        public PcmoverDirectMonitorManager(PcmMonitor mon) : base(mon)
        {
        }

        protected override void CloseConnection()
        {
            Elretra.Tools.Helpers.CodeHelper.trycatch(() =>
            {
                MonitorInterface?.ConfigureMonitorCallbacks(CallbackState.Unregister);
                _monitorConnection?.Close();
            });
            // Cleared outside the trycatch block, so HasConnection reads false once this method
            // returns.
            _monitorConnection = null;
        }

        protected override async Task<bool> Connect()
        {
            _monitorConnection = await _mon.PcmoverWcf?.ConnectToPcmoverMonitorAsync(MonitorEndpoint,
                new PcmoverMonitorCallback(PcmServiceEventAggregator, Ts));
            return HasConnection;
        }
    }
}
