using System.Net;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Facts about this machine on the network.
    /// </summary>
    public static class NetworkHelper
    {
        /// <summary> The host name under which this machine's services are addressed. </summary>
        public static string LocalHostName => Dns.GetHostName();
    }
}
