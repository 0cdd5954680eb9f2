/*
 * Hosts the unified service singleton with discovery and optional relay support. It registers a
 * PcmoverUnifiedEndpoint and gives every endpoint it configures a CultureBehavior.
 */
using System.Security.Claims;
using System.ServiceModel;
using System.ServiceModel.Description;

using Elretra.PcmoverUnified.Infrastructure;

using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Tools.Helpers.Wcf.AzureRelay;
using Elretra.Service.Infrastructure;

namespace Elretra.PcmoverUnified.Service
{
    public class UnifiedServiceHost : LlRelayServiceHostWithDiscovery
    {
        public UnifiedServiceHost(object singletonInstance, LlTraceSource ts, AzureWCFRelay azureWcfRelay = null)
            : base(singletonInstance, ts, azureWcfRelay)
        {
            ContractNamespace = "http://elretra.com/services/unifiedcontracts/v2.0041";

            // The endpoint is built from Support.AzureWcfRelay, not from the azureWcfRelay
            // argument passed to the base constructor.
            Endpoints.Add(new PcmoverUnifiedEndpoint(Support.AzureWcfRelay));
        }

        public override void ConfigureEndpoint(ServiceEndpoint serviceEndpoint)
        {
            // CultureBehavior is attached before the base configuration runs on the same endpoint.
            serviceEndpoint.Behaviors.Add(new CultureBehavior());
            base.ConfigureEndpoint(serviceEndpoint);
        }
    }
}
