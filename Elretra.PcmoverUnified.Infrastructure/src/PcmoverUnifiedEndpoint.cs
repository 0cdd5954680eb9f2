/*
 * Configures a relay-bindings endpoint for the IPcmoverUnified contract, setting its base name,
 * net.tcp port and contract details in the constructor.
 */
using System;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Tools.Helpers.Wcf.AzureRelay;

namespace Elretra.PcmoverUnified.Infrastructure
{
    public class PcmoverUnifiedEndpoint : RelayBindingsEndpoint
    {
        public PcmoverUnifiedEndpoint(AzureWCFRelay azureWcfRelay = null) : base(azureWcfRelay)
        {
            BaseName = "pcmoverunified";
            // This constructor registers a port only for the net.tcp scheme and sets none for any
            // other scheme.
            SetPort(Uri.UriSchemeNetTcp, 29725);
            Contract = new ContractInfo(typeof(IPcmoverUnified), "unified", "v2.0041");
        }
    }
}
