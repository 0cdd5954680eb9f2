/*
 * Opens a WCF client to the Pcmover loader's UI endpoint and exposes it through the same loader
 * interface as the service connection. A failure is traced only when verbose tracing is enabled,
 * but it is always stored in LastException.
 */
using System;
using System.Diagnostics;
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
    public class PcmoverLoaderUiConnection : ConnectionBase<PcmoverLoaderClient<IPcmoverLoaderUi>>,
        IPcmoverLoaderConnection
    {
        public IPcmoverLoaderBase LoaderInterface => _proxy;

        public PcmoverLoaderUiConnection(EndpointAddress endpointAddress, LlTraceSource ts) : base(ts)
        {
            try
            {
                Ts?.TraceVerbose($"Creating loader service connection at {endpointAddress}");

                var e = new PcmoverLoaderUiEndpoint
                {
                    Uri = endpointAddress.Uri
                };

                _proxy = new PcmoverLoaderClient<IPcmoverLoaderUi>(e.Binding, e.EndpointAddress);
                // Delegation lets the loader pass the caller's Windows identity on when it makes
                // further remote calls.
                _proxy.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
                _proxy.Open();
            }

            catch (Exception ex)
            {
                // Outside verbose tracing a failed open leaves no trace entry, so callers must
                // check IsOpen or LastException.
                if (Ts != null && Ts.ShouldTrace(TraceEventType.Verbose))
                {
                    Ts.TraceException(ex, $"PcmoverLoaderUiConnection constructor for {endpointAddress}");
                }

                _proxy = null;
                LastException = ex;
            }
        }
    }
}
