// Stand-in for the Azure relay SDK (Microsoft.ServiceBus, NuGet WindowsAzure.ServiceBus), which no
// registry serves: only the members the relay helpers call. The relay service itself is not rebuilt.
using System;
using System.ServiceModel.Channels;

namespace Microsoft.ServiceBus
{
    /// <summary> The relay binding; without the relay service it cannot open a channel here. </summary>
    public class NetTcpRelayBinding : Binding
    {
        public long MaxReceivedMessageSize { get; set; }

        public override string Scheme => "sb";

        public override BindingElementCollection CreateBindingElements() =>
            throw new NotSupportedException("The Azure relay is not available: Microsoft.ServiceBus is a stand-in here.");
    }
}
