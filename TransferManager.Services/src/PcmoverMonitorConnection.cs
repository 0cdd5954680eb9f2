/*
 * Opens a duplex WCF connection to the Pcmover monitor service and registers the callback so the
 * service can call back into it. The proxy is exposed as both the query and the monitor interface.
 * Nothing is traced, so a failure shows only as IsOpen false and, when an exception was thrown, in
 * LastException.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Proxies;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    internal class PcmoverMonitorConnection : ConnectionBase<PcmoverMonitorClient<IPcmoverMonitor>>, IPcmoverMonitorConnection
    {
        public IPcmoverQuery QueryInterface => _proxy;
        public IPcmoverMonitor MonitorInterface => _proxy;

        public PcmoverMonitorConnection(
            EndpointAddress endpointAddress,
            IPcmoverMonitorCallback callback,
            LlTraceSource ts) : base(ts)
        {
            // A null callback returns before any proxy is created, leaving IsOpen false and
            // LastException null.
            if (callback == null)
            {
                return;
            }

            try
            {
                var e = new PcmoverMonitorEndpoint
                {
                    Uri = endpointAddress.Uri
                };

                // An invalid endpoint is skipped without an exception, so LastException stays null
                // in that case too.
                if (e.Binding != null && e.IsValidContract)
                {
                    _proxy = new PcmoverMonitorClient<IPcmoverMonitor>(
                        new InstanceContext(callback),
                        e.Binding,
                        e.EndpointAddress);

                    // The behavior must be added before Open, because the endpoint description is
                    // applied when the client opens.
                    _proxy.Endpoint.Behaviors.Add(new CultureClientBehavior());
                    _proxy.Open();
                }
            }
            catch (Exception ex)
            {
                _proxy = null;
                LastException = ex;
            }
        }
    }
}
