using System.ServiceModel;
using System.ServiceModel.Channels;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;

namespace Elretra.Pcmover.Proxies
{
    /// <summary>
    /// Duplex client of a PCmover monitor endpoint (or of any contract derived from IPcmoverMonitor):
    /// the queries, plus the monitor events delivered to the callback instance. Each member forwards
    /// to Channel.
    /// </summary>
    public class PcmoverMonitorClient<T> : PcmoverQueryClient<T>, IPcmoverMonitor
        where T : class, IPcmoverMonitor
    {
        /// <summary>
        /// The callback instance receives the service's callbacks, so it must exist before the
        /// channel opens. Opens nothing: callers set credentials and behaviors first, then call Open.
        /// </summary>
        public PcmoverMonitorClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        // IPcmoverMonitor
        public void ConfigureMonitorCallbacks(CallbackState monitorCallbackState)
        {
            Channel.ConfigureMonitorCallbacks(monitorCallbackState);
        }
    }
}
