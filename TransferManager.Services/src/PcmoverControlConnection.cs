/*
 * Opens a duplex WCF connection to the Pcmover control service, which serves query, monitor and
 * control calls through one proxy. The caller's Windows identity may be delegated. Progress and
 * failures are traced, and errors end up in LastException rather than being thrown.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Description;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Proxies;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    internal class PcmoverControlConnection : ConnectionBase<PcmoverControlClient>, IPcmoverControlConnection
    {
        public IPcmoverQuery QueryInterface => _proxy;
        public IPcmoverMonitor MonitorInterface => _proxy;
        public IPcmoverControl ControlInterface => _proxy;

        public string HostName { get; }

        public PcmoverControlConnection( EndpointAddress endpointAddress, IPcmoverControlCallback callback, LlTraceSource ts) : base(ts)
        {
            // HostName starts empty so it is never null, even when the callback is missing.
            HostName = "";

            if (callback == null)
        {
            return;
        }

        try
        {
            Ts.TraceInformation($"Creating control connection to {endpointAddress.Uri}");
            // Set before the endpoint is built, so HostName keeps the target host even if building
            // or opening the proxy fails later.
            HostName = endpointAddress.Uri.Host;

            var e = new PcmoverControlEndpoint
            {
                Uri = endpointAddress.Uri
            };

            if (e.Binding != null && e.IsValidContract)
            {
                _proxy = new PcmoverControlClient(new InstanceContext(callback), e.Binding, e.EndpointAddress);

                _proxy.Endpoint.Behaviors.Add(new CultureClientBehavior());
                // Delegation lets the service use the caller's Windows credentials when it calls
                // on to other machines.
                _proxy.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
                _proxy.Open();
                Ts.TraceInformation($"Created control connection");
            }
            else
            {
                // This path records no LastException, so only the trace and IsOpen false show it.
                Ts.TraceInformation($"Invalid endpoint");
            }
        }
        catch (Exception ex)
        {
            Ts.TraceException(ex, @".ctor");
            _proxy = null;
            LastException = ex;
        }
        }
    }
}
