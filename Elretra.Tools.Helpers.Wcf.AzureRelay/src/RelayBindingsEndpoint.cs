/*
 * Standard bindings endpoint that also registers a NetTcpRelayBinding factory built on the given
 * relay credentials.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using Microsoft.ServiceBus;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
    public class RelayBindingsEndpoint : StandardBindingsEndpoint
    {
        public RelayBindingsEndpoint(AzureWCFRelay azureWcfRelay)
        {
            AddBindingFactory(new NetTcpRelayBindingFactory(azureWcfRelay));
        }
    }
}
