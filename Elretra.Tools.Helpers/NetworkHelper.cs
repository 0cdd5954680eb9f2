using System.Net;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Facts about this machine on the network.
    /// </summary>
    public static class NetworkHelper
    {
        /// <summary>
        /// The host name under which this machine's services are addressed: the appSetting
        /// "localHostName" where a machine needs another name for itself (such as localhost), else
        /// the machine's host name.
        /// </summary>
        public static string LocalHostName => ConfigHelper.GetStringSetting("localHostName", Dns.GetHostName());
    }
}
