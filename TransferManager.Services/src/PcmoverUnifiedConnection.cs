/*
 * Opens a duplex WCF client to a unified service endpoint, giving the service the caller's
 * callback through an InstanceContext. The constructor does not throw: if relay setup fails or any
 * exception occurs, it leaves the proxy null, and it records LastException in the exception case.
 * Callers such as PcmoverWcf test IsOpen afterwards to find out whether the connection is usable.
 */
using Elretra.PcmoverUnified.Contracts;
using Elretra.PcmoverUnified.Infrastructure;
using Elretra.PcmoverUnified.Proxies;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Security.Principal;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    public class PcmoverUnifiedConnection : ConnectionBase<PcmoverUnifiedClient>, IPcmoverUnifiedConnection
    {
        public string HostName { get; }
        public IPcmoverUnified UnifiedInterface => _proxy;

        public PcmoverUnifiedConnection(EndpointAddress endpointAddress, IPcmoverUnifiedCallback callback, LlTraceSource ts) : base(ts)
        {
            try
            {
                Ts?.TraceVerbose($"Creating unified connection at {endpointAddress}");
                // Set from the raw address first so HostName has a value even when the relay check
                // below fails; on success it is replaced by the endpoint's own host.
                HostName = endpointAddress.Uri.Host;
                var cxt = new InstanceContext(callback);
                var endpoint = new PcmoverUnifiedEndpoint
                {
                    Uri = endpointAddress.Uri,
                };
                _proxy = new PcmoverUnifiedClient(cxt, endpoint.Binding, endpoint.EndpointAddress);
                if (_proxy.IsOk)
                {
                    HostName = endpoint.Host;
                }
                else
                {
                    Ts?.TraceError($"PcmoverUnifiedConnection construction error: Relay initialization problem with {endpointAddress}");
                    _proxy = null;
                    return;
                }
                // Delegation lets the service act as the calling Windows user, including toward
                // other machines.
                _proxy.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
                _proxy.Endpoint.Behaviors.Add(new CultureClientBehavior());
                // The channel is opened last, after the credentials and culture behavior are
                // attached.
                _proxy.Open();
            }
            catch (Exception ex)
            {
                Ts?.TraceException(ex, $"PcmoverUnifiedConnection constructor for {endpointAddress}");
                _proxy = null;
                LastException = ex;
            }
        }
    }
}
