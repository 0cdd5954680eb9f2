using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elretra.Download.Contracts;
using Elretra.Service.Contracts;

namespace Elretra.Download.Proxies
{
    /// <summary>
    /// Duplex client of a download monitor endpoint (or of any contract derived from
    /// IDownloadMonitor): the queries, plus the status events delivered to the callback instance.
    /// Each member forwards to Channel.
    /// </summary>
    public class DownloadMonitorClient<T> : DuplexClientBase<T>, IDownloadMonitor
        where T : class, IDownloadMonitor
    {
        /// <summary>
        /// The callback instance receives the service's callbacks, so it must exist before the
        /// channel opens. Opens nothing: callers set credentials and behaviors first, then call Open.
        /// </summary>
        public DownloadMonitorClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        // IDownloadQuery
        public Version GetDownloadVersion()
        {
            return Channel.GetDownloadVersion();
        }

        public DownloadStatusInfo GetDownloadStatus()
        {
            return Channel.GetDownloadStatus();
        }

        // IDownloadMonitor
        public void ConfigureMonitorCallbacks(CallbackState monitorCallbackState)
        {
            Channel.ConfigureMonitorCallbacks(monitorCallbackState);
        }
    }
}
