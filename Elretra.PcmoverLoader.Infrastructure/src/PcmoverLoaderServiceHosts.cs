/*
 * Defines the net.tcp endpoints for the loader service and loader UI contracts, plus two
 * discovery-enabled hosts that each serve one singleton object on one of those endpoints. The
 * service and UI sides differ only in base name, contract interface and port.
 */
using System;
using Elretra.Discovery.Infrastructure;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.PcmoverLoader.Infrastructure
{
    public class PcmoverLoaderServiceEndpoint : StandardBindingsEndpoint
    {
        public PcmoverLoaderServiceEndpoint()
        {
            BaseName = "pcmoverloaderservice";
            // Both endpoints pass the same "load" name and version string, and the version matches
            // the suffix of the hosts' contract namespace.
            Contract = new ContractInfo(typeof(IPcmoverLoaderService), "load", "v2.0041");
            // This port differs from the UI endpoint's 29722, so both hosts can listen on one
            // machine at once.
            SetPort(Uri.UriSchemeNetTcp, 29724);
        }
    }

    public class PcmoverLoaderUiEndpoint : StandardBindingsEndpoint
    {
        public PcmoverLoaderUiEndpoint()
        {
            BaseName = "pcmoverloaderui";
            Contract = new ContractInfo(typeof(IPcmoverLoaderUi), "load", "v2.0041");
            SetPort(Uri.UriSchemeNetTcp, 29722);
        }
    }

    public class PcmoverLoaderServiceServiceHost : LlServiceHostWithDiscovery
    {
        public PcmoverLoaderServiceServiceHost(object singletonInstance, LlTraceSource ts)
            : base(singletonInstance, ts)
        {
            ContractNamespace = "http://elretra.com/services/pcmoverloadercontracts/v2.0041";
            // The constructor adds one endpoint, the service endpoint on port 29724.
            Endpoints.Add(new PcmoverLoaderServiceEndpoint());
        }
    }

    public class PcmoverLoaderUiServiceHost : LlServiceHostWithDiscovery
    {
        public PcmoverLoaderUiServiceHost(object singletonInstance, LlTraceSource ts)
            : base(singletonInstance, ts)
        {
            ContractNamespace = "http://elretra.com/services/pcmoverloadercontracts/v2.0041";
            Endpoints.Add(new PcmoverLoaderUiEndpoint());
        }
    }
}
