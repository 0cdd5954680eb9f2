using System.Linq;
using System.ServiceModel.Discovery;

namespace Elretra.Discovery.Infrastructure
{
    public static class EndpointDiscoveryMetadataExtensions
    {
        /// <summary> The endpoint's contract names and address, for the log. </summary>
        public static string GetFriendlyName(this EndpointDiscoveryMetadata metadata) =>
            string.Join(",", metadata.ContractTypeNames.Select(n => n.Name)) + " " + metadata.Address.Uri;
    }
}
