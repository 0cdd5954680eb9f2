/*
 * Describes a two-scheme endpoint whose first scheme is net.pipe and second is net.tcp, exposing
 * each scheme's address under its own property.
 */
using System.ServiceModel;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.PcmoverUnified.Service
{
    public class PipeAndTcpEndpoint : DoubleSchemeEndpoint
    {
        public EndpointAddress PipeEndpoint      => Scheme1Endpoint;
        public EndpointAddress TcpEndpoint       => Scheme2Endpoint;

        public PipeAndTcpEndpoint() : base("net.pipe", "net.tcp", true)
        {
        }
    }
}
