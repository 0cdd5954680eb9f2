// Stand-in for the Azure relay SDK (Microsoft.ServiceBus, NuGet WindowsAzure.ServiceBus), which no
// registry serves: only the members the relay helpers call. The relay service itself is not rebuilt.
using System;
using System.Collections.Generic;

namespace Microsoft.ServiceBus
{
    /// <summary> A relay listed in a namespace. </summary>
    public class RelayDescription
    {
        public string Path { get; set; }
    }

    /// <summary> The management client of a relay namespace; the service it asks is not here. </summary>
    public class NamespaceManager
    {
        public NamespaceManager(Uri address, TokenProvider tokenProvider)
        {
        }

        public IEnumerable<RelayDescription> GetRelays() =>
            throw new NotSupportedException("The Azure relay management service is not available: Microsoft.ServiceBus is a stand-in here.");
    }
}
