/*
 * Service host that adds Azure relay support to LlServiceHost by delegating to
 * RelayBindingsSupport, which may add the relay binding type after the base settings are read and
 * adds relay behaviors to service-bus endpoints after the base configuration.
 */
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
    public class LlRelayServiceHost : LlServiceHost
    {
        public RelayBindingsSupport Support { get; }
        public LlRelayServiceHost(object singletonInstance, LlTraceSource ts, AzureWCFRelay azureWcfRelay = null) : base(singletonInstance, ts)
        {
            Support = new RelayBindingsSupport(this, azureWcfRelay);
        }

        protected override void ReadSettings()
        {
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
