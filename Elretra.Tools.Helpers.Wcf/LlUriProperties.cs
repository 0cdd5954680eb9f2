using System;
using System.Linq;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// The parts of an endpoint address, scheme://host[:port]/BaseName/[Parameters/]Version/ContractName.
    /// </summary>
    public class LlUriProperties
    {
        public LlUriProperties(string scheme)
        {
            Scheme = scheme;
        }

        public string Scheme { get; }

        public string Host { get; set; }

        /// <summary> The port, or -1 for the scheme's default. </summary>
        public int Port { get; set; } = -1;

        public string BaseName { get; set; }

        public string Parameters { get; set; }

        public string Version { get; set; }

        public string ContractName { get; set; }

        /// <summary>
        /// The address built from the parts; setting it parses an address into them, the first path
        /// segment into BaseName, any middle ones into Parameters, and the last two into Version
        /// and ContractName.
        /// </summary>
        public virtual Uri Uri
        {
            get
            {
                var path = string.Join("/", new[] { BaseName, Parameters, Version, ContractName }.Where(s => !string.IsNullOrEmpty(s)));
                return new UriBuilder(Scheme, Host, Port, path).Uri;
            }
            set
            {
                Host = value.Host;
                Port = value.IsDefaultPort ? -1 : value.Port;
                var segments = value.AbsolutePath.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                BaseName = segments.Length > 0 ? segments[0] : null;
                Parameters = segments.Length > 3 ? string.Join("/", segments.Skip(1).Take(segments.Length - 3)) : string.Empty;
                Version = segments.Length > 2 ? segments[segments.Length - 2] : null;
                ContractName = segments.Length > 1 ? segments[segments.Length - 1] : null;
            }
        }
    }
}
