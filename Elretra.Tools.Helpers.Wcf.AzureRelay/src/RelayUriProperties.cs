/*
 * URI properties for relay endpoints, building the address from the relay's service namespace
 * instead of a host name.
 */
using System;
using Microsoft.ServiceBus;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
    public class RelayUriProperties : LlUriProperties
    {
        public override Uri Uri
        {
            get
            {
                // For Host "h", BaseName "b", Version "1" and ContractName "C" the path is h/b/1/C
                // under the relay namespace.
                var path = Host + "/" + BaseName + "/" + Version + "/" + ContractName;
                return ServiceBusEnvironment.CreateServiceUri(LlEndpoint.UriSchemeServiceBus, _azureWcfRelay.ServiceNamespace, path);  
            }

            set
            {
                base.Uri = value;
                // Shifts the parts parsed by the base setter one slot down, from BaseName into
                // Host and from Parameters into BaseName, because the relay URI carries the host
                // name inside its path.
                Host = BaseName;
                BaseName = Parameters;
                Parameters = String.Empty;
            }
        }

        private AzureWCFRelay _azureWcfRelay;

        public RelayUriProperties(AzureWCFRelay azureWcfRelay) : base(LlEndpoint.UriSchemeServiceBus)
        {
            _azureWcfRelay = azureWcfRelay;
        }
    }
}
