using System;
using System.ServiceModel.Channels;

namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// The address of a directly addressed (not multicast) discovery or announcement service; the
    /// parameterless form configures none.
    /// </summary>
    public class DiscoveryServiceConfig
    {
        public DiscoveryServiceConfig()
        {
        }

        /// <param name="binding">The binding to use, or null for the scheme's default.</param>
        public DiscoveryServiceConfig(string name, string scheme, int port, string host, string path, Binding binding)
        {
            Name = name;
            Scheme = scheme;
            Port = port;
            Host = host;
            Path = path;
            Binding = binding;
        }

        public string Name { get; }

        public string Scheme { get; }

        public int Port { get; }

        public string Host { get; }

        public string Path { get; }

        public Binding Binding { get; }

        public bool IsConfigured => Name != null;

        public Uri Uri => new UriBuilder(Scheme, Host, Port, Path).Uri;
    }
}
