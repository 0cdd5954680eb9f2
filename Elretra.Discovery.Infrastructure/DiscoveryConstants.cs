namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// Values shared by the discovering clients and the discoverable services.
    /// </summary>
    public static class DiscoveryConstants
    {
        /// <summary> The scheme of directly addressed discovery and announcement services. </summary>
        public const string DiscoveryServiceScheme = "net.tcp";

        /// <summary> Milliseconds between two find passes. </summary>
        public const int DiscoveryRetryTime = 30000;

        /// <summary> How many find passes in a row may miss an endpoint before it counts as lost. </summary>
        public const int DiscoveryMissedLimit = 3;

        /// <summary>
        /// The appSettings key that, set to false, turns UDP (WS-Discovery multicast) discovery and
        /// announcements off; they are on by default.
        /// </summary>
        public const string UseUdpDiscoverySetting = "useUdpDiscovery";
    }
}
