// Stand-in for the Azure relay SDK (Microsoft.ServiceBus, NuGet WindowsAzure.ServiceBus), which no
// registry serves: only the members the relay helpers call. The relay service itself is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.ServiceBus
{
    /// <summary> A relay listed in a namespace. </summary>
    public class RelayDescription
    {
        public string Path { get; set; }
    }

    /// <summary> The management client of a relay namespace, at the namespace's address. </summary>
    public class NamespaceManager
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

        private readonly Uri _address;
        private readonly TokenProvider _tokenProvider;

        public NamespaceManager(Uri address, TokenProvider tokenProvider)
        {
            _address = address;
            _tokenProvider = tokenProvider;
        }

        /// <summary>
        /// Asks the namespace for its relays: a GET of the Atom feed "$Resources/Relays" under the
        /// namespace address, signed with the token provider; each entry's title is a relay path. A
        /// refused or failed request throws a WebException.
        /// </summary>
        public IEnumerable<RelayDescription> GetRelays()
        {
            HttpWebRequest request = WebRequest.CreateHttp(new Uri(_address, "$Resources/Relays"));
            request.Headers[HttpRequestHeader.Authorization] = _tokenProvider.GetSharedAccessSignature(_address);
            using (WebResponse response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                return XDocument.Load(stream).Root.Elements(Atom + "entry")
                    .Select(entry => new RelayDescription { Path = (string)entry.Element(Atom + "title") })
                    .ToList();
            }
        }
    }
}
