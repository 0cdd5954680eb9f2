/*
 * Same relay extension as the plain relay host, applied to the discovery-enabled host. Settings
 * and endpoint configuration run the base step first and then the relay step. A null relay
 * argument lets the support object load its credentials from the registry.
 */
using System.ServiceModel.Description;
using Elretra.Discovery.Infrastructure;
using Elretra.Tools.Helpers.Wcf.AzureRelay;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
    public class LlRelayServiceHostWithDiscovery : LlServiceHostWithDiscovery
    {
        public RelayBindingsSupport Support { get; }
        public LlRelayServiceHostWithDiscovery(object singletonInstance, LlTraceSource ts, AzureWCFRelay azureWcfRelay = null) 
            : base(singletonInstance, ts)
        {
            Support = new RelayBindingsSupport(this, azureWcfRelay);
        }

        protected override void ReadSettings()
        {
            // Base settings are read before the relay settings, so the relay binding type is
            // appended after the standard ones.
            base.ReadSettings();
            Support.ReadSettings();
        }

        public override void ConfigureEndpoint(ServiceEndpoint endpoint)
        {
            base.ConfigureEndpoint(endpoint);
            Support.ConfigureEndpoint(endpoint);
        }
    }
}
