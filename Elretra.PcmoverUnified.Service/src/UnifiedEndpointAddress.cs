/*
 * Classifies a discovered WCF endpoint by the contracts it advertises. The constructor scans the
 * contract names in the discovery metadata and maps the first known namespace and name pair to a
 * UnifiedEndpointType. Only after a match does it record the endpoint address and host name;
 * otherwise the object stays Invalid and Address stays null.
 */
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Xml;

namespace Elretra.PcmoverUnified.Service
{
    /// <summary>
    /// Invalid is listed first, so it is also the default value of this enum.
    /// </summary>
    public enum UnifiedEndpointType { Invalid, LoaderService, LoaderUi, PcmoverControl, DownloadControl };

    public class UnifiedEndpointAddress
    {
        public bool            IsValid  => Type != UnifiedEndpointType.Invalid;
        public EndpointAddress Address  { get; }
        public string          HostName { get; private set; }
        public UnifiedEndpointType Type { get; } = UnifiedEndpointType.Invalid;


        public UnifiedEndpointAddress(EndpointDiscoveryMetadata edm)
        {
            // The loop breaks at the first contract that sets a type, so when metadata lists
            // several known contracts the earliest one decides; for example, IPcmoverLoaderUi
            // listed before IDownloadControl gives LoaderUi.
            foreach (XmlQualifiedName contractName in edm.ContractTypeNames)
            {
                if (contractName.Namespace == "http://elretra.com/services/pcmoverloadercontracts/v2.0041")
                {
                    if (contractName.Name == "IPcmoverLoaderService")        Type = UnifiedEndpointType.LoaderService;
                    else if (contractName.Name == "IPcmoverLoaderUi")        Type = UnifiedEndpointType.LoaderUi;
                }
                else if (contractName.Namespace == "http://elretra.com/services/contracts/v2.0041")
                {
                    if (contractName.Name == "IPcmoverControl") Type = UnifiedEndpointType.PcmoverControl;
                }
                else if (contractName.Namespace == "http://elretra.com/services/downloadcontracts/v2.0041")
                {
                    if (contractName.Name == "IDownloadControl") Type = UnifiedEndpointType.DownloadControl;
                }

                // Names in a known namespace that match none of its contracts leave the type
                // Invalid, and scanning moves on to the next contract.
                if (IsValid)
                {
                    Address = edm.Address;
                    HostName = Address.Uri.Host;
                    break;
                }
            }
        }


        /// <summary>
        /// Returns the text null for an invalid endpoint instead of dereferencing the missing
        /// Address.
        /// </summary>
        public override string ToString()
        {
            if (Address == null)
                return "null";

            return Address.ToString();
        }
    }
}
