using Prism.Events;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The events of the discovery of the computers' endpoints.
    /// </summary>
    public class DiscoveryEvents
    {
        /// <summary> An endpoint not known before was found. </summary>
        public class EndpointFound : PubSubEvent<PcmoverEndpointAddress>
        {
        }

        /// <summary> An endpoint is gone. </summary>
        public class EndpointLost : PubSubEvent<PcmoverEndpointAddress>
        {
        }

        /// <summary> A known endpoint was found again. </summary>
        public class EndpointRefreshed : PubSubEvent<PcmoverEndpointAddress>
        {
        }

        /// <summary> A discovery pass begins. </summary>
        public class StartDiscovery : PubSubEvent
        {
        }

        /// <summary> The user removed the computer of this host name from the list. </summary>
        public class RemoveComputerRequest : PubSubEvent<string>
        {
        }
    }
}
