/*
 * Client base that attaches registry-loaded relay credentials to service-bus endpoints after the
 * base constructor has set up the endpoint. IsOk reports false only when the endpoint needs the
 * relay but no credentials could be loaded. The client can still be used then, but it has no SAS
 * behavior.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elretra.Tools.Helpers.Wcf.AzureRelay;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
    public class RelayClientBase<TChannel> : ClientBase<TChannel> where TChannel : class
    {
        public bool IsOk { get; private set; }

        public RelayClientBase()
        {
            InitRelay();
        }

        public RelayClientBase(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) :
            base(callbackInstance, binding, remoteAddress)
        {
            InitRelay();
        }

        public RelayClientBase(InstanceContext callbackInstance, string endpointConfigurationName) :
            base(callbackInstance, endpointConfigurationName)
        {
            InitRelay();
        }

        protected void InitRelay()
        {
            IsOk = true;
            // Checks the binding's scheme, not the address, so this decision is made by the
            // configured binding type.
            if (Endpoint.Binding.Scheme == LlEndpoint.UriSchemeServiceBus)
            {
                var azureWcfRelay = new AzureWCFRelay();
                if (azureWcfRelay)
                    Endpoint.Behaviors.Add(azureWcfRelay.SasCredential);
                else
                    IsOk = false;
            }
        }
    }
}
