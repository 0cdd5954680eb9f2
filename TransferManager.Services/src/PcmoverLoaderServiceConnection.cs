/*
 * Opens a WCF client, with no callback, to the Pcmover loader service endpoint and exposes it as
 * the loader interface. Unlike the Pcmover connections, it builds the proxy without checking the
 * endpoint's binding or contract. Any failure in building or opening is traced and kept in
 * LastException.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverLoad.Proxies;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    public class PcmoverLoaderServiceConnection : ConnectionBase<PcmoverLoaderClient<IPcmoverLoaderService>>,
        IPcmoverLoaderConnection
    {
        public IPcmoverLoaderBase LoaderInterface => _proxy;

        public PcmoverLoaderServiceConnection(EndpointAddress endpointAddress, LlTraceSource ts) : base(ts)
        {
            try
            {
                Ts?.TraceVerbose($"Creating loader service connection at {endpointAddress}");

                var e = new PcmoverLoaderServiceEndpoint
                {
                    Uri = endpointAddress.Uri
                };


                _proxy = new PcmoverLoaderClient<IPcmoverLoaderService>(e.Binding, e.EndpointAddress);
                // Delegation allows the loader service to pass the caller's Windows identity on to
                // further remote calls.
                _proxy.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
                _proxy.Open();
            }

            catch (Exception ex)
            {
                Ts?.TraceException(ex, $"PcmoverLoaderServiceConnection constructor for {endpointAddress}");
                // The reference is dropped so that IsOpen reports false after a failed open.
                _proxy = null;
                LastException = ex;
            }
        }
    }
}
