using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Xml;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.PcmoverService.Infrastructure;
using Elretra.PcmoverUnified.Contracts;
using Elretra.PcmoverUnified.Infrastructure;
using Elretra.Tools.Helpers.Wcf;

namespace TransferManager.Infrastructure
{
    /// <summary> Which service of a computer an endpoint serves. </summary>
    public enum PcmoverEndpointType
    {
        Invalid,
        LoaderService,
        LoaderUi,
        PcmoverQuery,
        PcmoverMonitor,
        PcmoverControl,
        DownloadQuery,
        DownloadMonitor,
        DownloadControl,
        Unified
    }

    /// <summary>
    /// A service endpoint of a computer: its type, address and host, and what discovery knows of
    /// it. An endpoint of no known service is not valid.
    /// </summary>
    public class PcmoverEndpointAddress
    {
        private static readonly Tuple<Type, PcmoverEndpointType>[] ContractTypes =
        {
            Tuple.Create(typeof(IPcmoverLoaderService), PcmoverEndpointType.LoaderService),
            Tuple.Create(typeof(IPcmoverLoaderUi), PcmoverEndpointType.LoaderUi),
            Tuple.Create(typeof(IPcmoverQuery), PcmoverEndpointType.PcmoverQuery),
            Tuple.Create(typeof(IPcmoverMonitor), PcmoverEndpointType.PcmoverMonitor),
            Tuple.Create(typeof(IPcmoverControl), PcmoverEndpointType.PcmoverControl),
            Tuple.Create(typeof(IDownloadQuery), PcmoverEndpointType.DownloadQuery),
            Tuple.Create(typeof(IDownloadMonitor), PcmoverEndpointType.DownloadMonitor),
            Tuple.Create(typeof(IDownloadControl), PcmoverEndpointType.DownloadControl),
            Tuple.Create(typeof(IPcmoverUnified), PcmoverEndpointType.Unified),
        };

        /// <summary> The qualified name of each contract, as discovery reports it. </summary>
        private static readonly Lazy<XmlQualifiedName[]> ContractNames = new Lazy<XmlQualifiedName[]>(() =>
            ContractTypes.Select(c => ContractDescription.GetContract(c.Item1)).Select(d => new XmlQualifiedName(d.Name, d.Namespace)).ToArray());

        /// <summary> The endpoint of each type, whose base name and contract name an address is matched by. </summary>
        private static readonly Func<LlEndpoint>[] Endpoints =
        {
            () => new PcmoverLoaderServiceEndpoint(), () => new PcmoverLoaderUiEndpoint(), () => new PcmoverQueryEndpoint(),
            () => new PcmoverMonitorEndpoint(), () => new PcmoverControlEndpoint(), () => new DownloadQueryEndpoint(),
            () => new DownloadMonitorEndpoint(), () => new DownloadControlEndpoint(), () => new PcmoverUnifiedEndpoint(),
        };

        public PcmoverEndpointAddress(PcmoverEndpointType type, EndpointAddress address, bool isAdded)
        {
            Type = type;
            Address = address;
            HostName = address?.Uri.Host;
            IsAdded = isAdded;
        }

        /// <summary> An endpoint added by hand. </summary>
        public PcmoverEndpointAddress(PcmoverEndpointType type, EndpointAddress address) : this(type, address, true)
        {
        }

        /// <summary> A discovered endpoint, typed by the first contract it serves that is known. </summary>
        public PcmoverEndpointAddress(EndpointDiscoveryMetadata edm)
            : this(TypeOf(edm.ContractTypeNames), edm.Address, false)
        {
        }

        /// <summary> An endpoint known only by its address (a relay's), typed by the base and contract names in it. </summary>
        public PcmoverEndpointAddress(EndpointAddress address) : this(PcmoverEndpointType.Invalid, address, false)
        {
            for (var i = 0; i < Endpoints.Length; i++)
            {
                var endpoint = Endpoints[i]();
                var properties = endpoint.GetUriProperties(address.Uri);
                if (properties.BaseName == endpoint.BaseName && properties.ContractName == endpoint.Contract.ContractName)
                {
                    Type = ContractTypes[i].Item2;
                    HostName = properties.Host;
                    break;
                }
            }
        }

        public bool IsValid => Type != PcmoverEndpointType.Invalid && Address != null;

        public PcmoverEndpointType Type { get; }

        public EndpointAddress Address { get; }

        public string HostName { get; }

        /// <summary> True for an endpoint added by hand, which is kept when discovery does not find it. </summary>
        public bool IsAdded { get; }

        /// <summary> The discovery passes in a row that missed the endpoint. </summary>
        public int MissedDiscoveryCount { get; set; }

        /// <summary> When the endpoint was last found. </summary>
        public DateTime DiscoveryTime { get; set; } = DateTime.Now;

        public string DisplayName => $"{Type} {Address?.Uri}";

        public override string ToString() => DisplayName;

        private static PcmoverEndpointType TypeOf(Collection<XmlQualifiedName> contractTypeNames)
        {
            foreach (var name in contractTypeNames)
            {
                var i = Array.IndexOf(ContractNames.Value, name);
                if (i >= 0)
                {
                    return ContractTypes[i].Item2;
                }
            }
            return PcmoverEndpointType.Invalid;
        }
    }
}
