using System.ServiceModel;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// The addresses of one service under two schemes, of which one is preferred while known.
    /// </summary>
    public class DoubleSchemeEndpoint
    {
        private readonly string _scheme1;
        private readonly string _scheme2;
        private readonly bool _preferScheme1;

        public DoubleSchemeEndpoint(string scheme1, string scheme2, bool preferScheme1)
        {
            _scheme1 = scheme1;
            _scheme2 = scheme2;
            _preferScheme1 = preferScheme1;
        }

        public EndpointAddress Scheme1Endpoint { get; private set; }

        public EndpointAddress Scheme2Endpoint { get; private set; }

        /// <summary> The preferred known address, else the other one, else null. </summary>
        public EndpointAddress Endpoint => _preferScheme1 ? Scheme1Endpoint ?? Scheme2Endpoint : Scheme2Endpoint ?? Scheme1Endpoint;

        /// <summary> Keeps the address under its scheme; true when that changed the known address. </summary>
        public bool SetEndpoint(EndpointAddress address)
        {
            var scheme = address.Uri.Scheme;
            if (scheme == _scheme1 && Scheme1Endpoint?.Uri != address.Uri)
            {
                Scheme1Endpoint = address;
                return true;
            }

            if (scheme == _scheme2 && Scheme2Endpoint?.Uri != address.Uri)
            {
                Scheme2Endpoint = address;
                return true;
            }

            return false;
        }

        /// <summary> Forgets the address if it is known; true when it was. </summary>
        public bool RemoveEndpoint(EndpointAddress address)
        {
            if (Scheme1Endpoint != null && Scheme1Endpoint.Uri == address.Uri)
            {
                Scheme1Endpoint = null;
                return true;
            }

            if (Scheme2Endpoint != null && Scheme2Endpoint.Uri == address.Uri)
            {
                Scheme2Endpoint = null;
                return true;
            }

            return false;
        }
    }
}
