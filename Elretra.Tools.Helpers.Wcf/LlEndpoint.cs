using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// One service endpoint over every scheme it has a binding factory for: it builds the address
    /// scheme://host[:port]/BaseName/[Parameters/]Version/ContractName for the scheme of its
    /// current binding, and parses such an address back.
    /// </summary>
    public class LlEndpoint
    {
        public const string UriSchemeServiceBus = "sb";

        private readonly List<BindingFactory> _bindingFactories = new List<BindingFactory>();
        private readonly Dictionary<string, int> _ports = new Dictionary<string, int>();
        private string _uriContractName;
        private string _uriVersion;

        /// <summary> The host of the addresses; this machine by default. </summary>
        public string Host { get; set; } = NetworkHelper.LocalHostName;

        public string BaseName { get; set; }

        public string Parameters { get; set; }

        public ContractInfo Contract { get; set; }

        /// <summary> The binding of the address in use; its scheme chooses the address's scheme. </summary>
        public Binding Binding { get; set; }

        public IEnumerable<BindingFactory> BindingFactories => _bindingFactories;

        protected void AddBindingFactory(BindingFactory bindingFactory) => _bindingFactories.Add(bindingFactory);

        public void SetPort(string scheme, int port) => _ports[scheme] = port;

        /// <summary> A new binding of the given type, or null when no factory makes that type. </summary>
        public Binding CreateBindingFromType(Type bindingType) =>
            _bindingFactories.FirstOrDefault(f => f.Type == bindingType)?.CreateBinding(Parameters);

        /// <summary> The parts of <paramref name="uri"/>, parsed the way its scheme's factory parses them. </summary>
        public LlUriProperties GetUriProperties(Uri uri)
        {
            var properties = FactoryOf(uri.Scheme)?.GetUriProperties() ?? new LlUriProperties(uri.Scheme);
            properties.Uri = uri;
            return properties;
        }

        /// <summary>
        /// The address for the current binding's scheme, or null when there is no binding or
        /// contract. Setting it takes the host, port, base name and parameters from the address and
        /// a new binding for its scheme.
        /// </summary>
        public Uri Uri
        {
            get
            {
                var factory = Binding == null ? null : FactoryOf(Binding.Scheme);
                if (factory == null || Contract == null)
                {
                    return null;
                }

                var properties = factory.GetUriProperties();
                properties.Host = Host;
                properties.Port = _ports.TryGetValue(factory.Scheme, out var port) ? port : -1;
                properties.BaseName = BaseName;
                properties.Parameters = Parameters;
                properties.Version = Contract.Version;
                properties.ContractName = Contract.ContractName;
                return properties.Uri;
            }
            set
            {
                var properties = GetUriProperties(value);
                Host = properties.Host;
                BaseName = properties.BaseName;
                Parameters = properties.Parameters;
                if (properties.Port > 0)
                {
                    SetPort(value.Scheme, properties.Port);
                }

                _uriContractName = properties.ContractName;
                _uriVersion = properties.Version;
                Binding = FactoryOf(value.Scheme)?.CreateBinding(Parameters);
            }
        }

        /// <summary> The address of <see cref="Uri"/>, or null when none can be formed. </summary>
        public EndpointAddress EndpointAddress
        {
            get
            {
                try
                {
                    var uri = Uri;
                    return uri == null ? null : new EndpointAddress(uri);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// False when an address was set whose contract name or version is not this endpoint's.
        /// </summary>
        public bool IsValidContract =>
            Contract != null && (_uriContractName == null || (_uriContractName == Contract.ContractName && _uriVersion == Contract.Version));

        private BindingFactory FactoryOf(string scheme) => _bindingFactories.FirstOrDefault(f => f.Scheme == scheme);
    }

    /// <summary>
    /// An endpoint over net.tcp and net.pipe.
    /// </summary>
    public class StandardBindingsEndpoint : LlEndpoint
    {
        public StandardBindingsEndpoint()
        {
            AddBindingFactory(new NetTcpBindingFactory());
            AddBindingFactory(new NetNamedPipeBindingFactory());
        }
    }
}
