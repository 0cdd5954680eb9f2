/*
 * Relay logic shared by both relay service hosts. When relay credentials are available and the
 * config setting allows it, it adds NetTcpRelayBinding to the host's binding types. It also gives
 * every service-bus endpoint private discovery settings and the SAS credential behavior.
 */
using Elretra.Tools.Helpers;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Microsoft.ServiceBus;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
    public class RelayBindingsSupport
    {
        private LlServiceHost _serviceHost;
        public string CreateTcpRelayBindingsSetting { get; set; } = "createTcpRelayBindings";
        public bool CreateTcpRelayBindings { get; set; } = true;

        public AzureWCFRelay AzureWcfRelay { get; }

        internal RelayBindingsSupport(LlServiceHost serviceHost, AzureWCFRelay azureWcfRelay)
        {
            _serviceHost = serviceHost;
            AzureWcfRelay = azureWcfRelay ?? new AzureWCFRelay();
        }

        internal void ReadSettings()
        {
            // The config lookup is skipped entirely when relay is disabled or unconfigured; once
            // the flag is false it stays false on later calls.
            if (CreateTcpRelayBindings && AzureWcfRelay)
            {
                CreateTcpRelayBindings = ConfigHelper.GetBoolSetting(CreateTcpRelayBindingsSetting, true);
                if (CreateTcpRelayBindings && AzureWcfRelay)
                    _serviceHost.BindingTypes.Add(typeof (NetTcpRelayBinding));
            }
        }

        internal void ConfigureEndpoint(ServiceEndpoint endpoint)
        {
            // Endpoints using any other scheme are left untouched.
            if (endpoint.Address.Uri.Scheme == LlEndpoint.UriSchemeServiceBus)
            {
                // no udp mode on service bus so need to supply this behavior
                IEndpointBehavior ra = new ServiceRegistrySettings(DiscoveryType.Private);
                endpoint.Behaviors.Add(ra);

                endpoint.Behaviors.Add(AzureWcfRelay.SasCredential);
            }
        }
    }
}
