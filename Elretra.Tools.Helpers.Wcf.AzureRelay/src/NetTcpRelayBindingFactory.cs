/*
 * Binding factory for the service-bus scheme that creates NetTcpRelayBinding instances and
 * supplies relay-aware URI properties built on the shared relay credentials.
 */
using System.ServiceModel.Channels;
using Elretra.Tools.Helpers.Wcf.AzureRelay;
using Microsoft.ServiceBus;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
    public class NetTcpRelayBindingFactory : BindingFactory
    {
        private AzureWCFRelay _azureWcfRelay;

        /// <summary>
        /// Falls back to a registry-loaded relay when the constructor was given null, creating it
        /// only on first use.
        /// </summary>
        private AzureWCFRelay AzureWcfRelay
        {
            get
            {
                if (_azureWcfRelay == null)
                    _azureWcfRelay = new AzureWCFRelay();
                return _azureWcfRelay;
            }
        }

        public NetTcpRelayBindingFactory(AzureWCFRelay azureWcfRelay)
        {
            Scheme = LlEndpoint.UriSchemeServiceBus;
            Type = typeof (NetTcpRelayBinding);
            _azureWcfRelay = azureWcfRelay;
        }

        /// <summary>
        /// The parameters string is ignored; only the message size limit is copied from the base
        /// factory.
        /// </summary>
        protected override Binding Create(string parameters)
        {
            var binding = new NetTcpRelayBinding
            {
                MaxReceivedMessageSize = MaxReceivedMessageSize
            };
            return binding;
        }

        public override LlUriProperties GetUriProperties()
        {
            return new RelayUriProperties(AzureWcfRelay);
        }
    }
}
