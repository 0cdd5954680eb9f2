// Stand-in for the Azure relay SDK (Microsoft.ServiceBus, NuGet WindowsAzure.ServiceBus), which no
// registry serves: only the members the relay helpers call. The relay service itself is not rebuilt.
using System;

namespace Microsoft.ServiceBus
{
    public static class ServiceBusEnvironment
    {
        /// <summary>
        /// The environment variable that moves the http and https addresses of every namespace (the
        /// management service's): an address with "{0}" for the namespace, such as
        /// "http://127.0.0.1:8080/{0}/". Unset, they stay at {namespace}.servicebus.windows.net.
        /// </summary>
        private const string NamespaceAddressVariable = "SERVICEBUS_NAMESPACE_ADDRESS";

        /// <summary> scheme://{serviceNamespace}.servicebus.windows.net/{servicePath} </summary>
        public static Uri CreateServiceUri(string scheme, string serviceNamespace, string servicePath) =>
            CreateServiceUri(scheme, serviceNamespace, servicePath, false);

        public static Uri CreateServiceUri(string scheme, string serviceNamespace, string servicePath, bool suppressRelayCheck)
        {
            if (string.IsNullOrEmpty(serviceNamespace))
            {
                throw new ArgumentException("A relay namespace is needed.", nameof(serviceNamespace));
            }

            string namespaceAddress = Environment.GetEnvironmentVariable(NamespaceAddressVariable);
            if (!string.IsNullOrEmpty(namespaceAddress) && (scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps))
            {
                return new Uri(new Uri(string.Format(namespaceAddress, serviceNamespace)), servicePath);
            }

            return new UriBuilder(scheme, serviceNamespace + ".servicebus.windows.net", -1, servicePath).Uri;
        }
    }
}
