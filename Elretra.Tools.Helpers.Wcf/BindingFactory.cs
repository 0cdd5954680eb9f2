using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// Makes the binding, and parses the addresses, of one URI scheme.
    /// </summary>
    public abstract class BindingFactory
    {
        /// <summary> The URI scheme whose addresses this factory serves. </summary>
        public string Scheme { get; set; }

        /// <summary> The type of the bindings it makes. </summary>
        public Type Type { get; set; }

        /// <summary> Large enough for the policies and lists the services exchange. </summary>
        public long MaxReceivedMessageSize { get; } = 64 * 1024 * 1024;

        protected abstract Binding Create(string parameters);

        public virtual LlUriProperties GetUriProperties() => new LlUriProperties(Scheme);

        internal Binding CreateBinding(string parameters) => Create(parameters);
    }

    /// <summary>
    /// net.tcp addresses, with the default (Windows transport) security.
    /// </summary>
    public class NetTcpBindingFactory : BindingFactory
    {
        public NetTcpBindingFactory()
        {
            Scheme = Uri.UriSchemeNetTcp;
            Type = typeof(NetTcpBinding);
        }

        protected override Binding Create(string parameters) =>
            new NetTcpBinding { MaxReceivedMessageSize = MaxReceivedMessageSize, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
    }

    /// <summary>
    /// net.pipe addresses, for services on the same machine.
    /// </summary>
    public class NetNamedPipeBindingFactory : BindingFactory
    {
        public NetNamedPipeBindingFactory()
        {
            Scheme = Uri.UriSchemeNetPipe;
            Type = typeof(NetNamedPipeBinding);
        }

        protected override Binding Create(string parameters) =>
            new NetNamedPipeBinding { MaxReceivedMessageSize = MaxReceivedMessageSize, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
    }
}
