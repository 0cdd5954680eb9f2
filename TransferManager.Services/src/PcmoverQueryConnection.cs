/*
 * Opens a WCF client to the Pcmover query service without a callback and exposes it as the query
 * interface. An invalid endpoint leaves the connection closed with no exception. Any thrown
 * failure is stored in LastException without being traced.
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
    internal class PcmoverQueryConnection : ConnectionBase<PcmoverQueryClient<IPcmoverQuery>>, IPcmoverQueryConnection
    {
        public IPcmoverQuery QueryInterface => _proxy;

        public PcmoverQueryConnection(EndpointAddress endpointAddress, LlTraceSource ts) : base(ts)
        {
            try
            {
                var e = new PcmoverQueryEndpoint
                {
                    Uri = endpointAddress.Uri
                };

                if (e.Binding != null && e.IsValidContract)
                {
                    _proxy = new PcmoverQueryClient<IPcmoverQuery>(e.Binding, e.EndpointAddress);

                    // As in the other connections, the behavior is attached before Open so that it
                    // takes part in the opened client.
                    _proxy.Endpoint.Behaviors.Add(new CultureClientBehavior());
                    _proxy.Open();
                }
            }
            catch (Exception ex)
            {

                // Dropping the proxy makes IsOpen false and QueryInterface null after any failure.
                _proxy = null;
                LastException = ex;
            }
        }
    }
}
