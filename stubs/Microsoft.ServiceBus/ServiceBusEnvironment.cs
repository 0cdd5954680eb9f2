// Stand-in for the Azure relay SDK (Microsoft.ServiceBus, NuGet WindowsAzure.ServiceBus), which no
// registry serves: only the members the relay helpers call. The relay service itself is not rebuilt.
using System;

namespace Microsoft.ServiceBus
{
    public static class ServiceBusEnvironment
    {
        /// <summary> scheme://{serviceNamespace}.servicebus.windows.net/{servicePath} </summary>
        public static Uri CreateServiceUri(string scheme, string serviceNamespace, string servicePath) =>
            CreateServiceUri(scheme, serviceNamespace, servicePath, false);

        public static Uri CreateServiceUri(string scheme, string serviceNamespace, string servicePath, bool suppressRelayCheck)
        {
            if (string.IsNullOrEmpty(serviceNamespace))
            {
                throw new ArgumentException("A relay namespace is needed.", nameof(serviceNamespace));
            }

            return new UriBuilder(scheme, serviceNamespace + ".servicebus.windows.net", -1, servicePath).Uri;
        }
    }
}
