/*
 * Opens a duplex WCF connection to the download monitor service and hands the callback to the
 * service through an InstanceContext. Both interface properties return the same proxy, and both
 * are null when no connection was made.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using Elretra.Download.Contracts;
using Elretra.Download.Proxies;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    internal class DownloadMonitorConnection : ConnectionBase<DownloadMonitorClient<IDownloadMonitor>>,
        IDownloadMonitorConnection
    {
        public IDownloadMonitor MonitorInterface => _proxy;
        public IDownloadQuery QueryInterface => _proxy;

        public DownloadMonitorConnection(
            EndpointAddress endpointAddress,
            IDownloadMonitorCallback callback,
            LlTraceSource ts)
            : base(ts)
        {
            // A null callback leaves the object closed, with IsOpen false and LastException null.
            if (callback == null)
            {
                return;
            }

            try
            {
                var e = new DownloadMonitorEndpoint
                {
                    Uri = endpointAddress.Uri
                };

                // An endpoint with no binding or an invalid contract is skipped without an
                // exception, so the caller sees only IsOpen false.
                if (e.Binding != null && e.IsValidContract)
                {
                    _proxy = new DownloadMonitorClient<IDownloadMonitor>(
                        new InstanceContext(callback),
                        e.Binding,
                        e.EndpointAddress);
                    // The behavior is added before Open, because the endpoint description is
                    // applied when the client opens.
                    _proxy.Endpoint.Behaviors.Add(new CultureClientBehavior());

                    _proxy.Open();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from Open, leaves the proxy null and the exception in
                // LastException.
                Ts?.TraceException(ex, $"DownloadMonitorConnection constructor for {endpointAddress}");
                _proxy = null;
                LastException = ex;
            }
        }
    }
}
