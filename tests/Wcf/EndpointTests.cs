/*
 * Checks how the endpoint classes build addresses from a host, a binding and their own defaults,
 * and how an address is mapped back to an endpoint class.
 */
using System;
using System.ServiceModel;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.PcmoverService.Infrastructure;
using Elretra.PcmoverUnified.Infrastructure;
using Xunit;

namespace Elretra.Tests.Wcf
{
    public class EndpointTests
    {
        /// <summary>
        /// The binding is set after the host because its type picks the scheme; the result is the
        /// full address built from both.
        /// </summary>
        private static string Address<T>(T endpoint, string host = "pc1") where T : Elretra.Tools.Helpers.Wcf.LlEndpoint
        {
            endpoint.Host = host;
            endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
            return endpoint.EndpointAddress.Uri.AbsoluteUri;
        }

        [Fact]
        public void EndpointsBuildTheirAddressesAndPorts()
        {
            // Each class supplies its own default port, service path and final contract segment;
            // only the host comes from the helper.
            Assert.Equal("net.tcp://pc1:29725/pcmoverunified/v2.0041/unified", Address(new PcmoverUnifiedEndpoint()));
            Assert.Equal("net.tcp://pc1:29724/pcmoverloaderservice/v2.0041/load", Address(new PcmoverLoaderServiceEndpoint()));
            Assert.Equal("net.tcp://pc1:29722/pcmoverloaderui/v2.0041/load", Address(new PcmoverLoaderUiEndpoint()));
            Assert.Equal("net.tcp://pc1:29723/lldownload/v2.0041/monitor", Address(new DownloadMonitorEndpoint()));
            Assert.Equal("net.tcp://pc1:29719/pcmoverservice/v2.0041/query", Address(new PcmoverQueryEndpoint()));

            // A named-pipe binding gives the net.pipe scheme and no port, keeping the same path.
            var pipe = new PcmoverLoaderServiceEndpoint { Host = "pc1" };
            pipe.Binding = pipe.CreateBindingFromType(typeof(NetNamedPipeBinding));
            Assert.Equal("net.pipe://pc1/pcmoverloaderservice/v2.0041/load", pipe.EndpointAddress.Uri.AbsoluteUri);
        }

        [Fact]
        public void CreateEndpointPicksTheClassByContractName()
        {
            // The class is chosen from the address's last segment, and the explicit port 4000 is
            // kept as given.
            var control = PcmoverEndpoint.CreateEndpoint(new Uri("net.tcp://pc2:4000/pcmoverservice/v2.0041/control"));
            Assert.IsType<PcmoverControlEndpoint>(control);
            Assert.True(control.IsValidContract);
            Assert.Equal("net.tcp://pc2:4000/pcmoverservice/v2.0041/control", control.EndpointAddress.Uri.AbsoluteUri);

            Assert.IsType<PcmoverMonitorEndpoint>(PcmoverEndpoint.CreateEndpoint(new Uri("net.tcp://pc2/pcmoverservice/v2.0041/monitor")));
            // An unrecognised contract segment yields null instead of an endpoint.
            Assert.Null(PcmoverEndpoint.CreateEndpoint(new Uri("net.tcp://pc2/pcmoverservice/v2.0041/unknown")));
        }

        [Fact]
        public void AnAddressOfAnotherContractIsNotValid()
        {
            // Setting Uri directly skips the class choice, so the mismatch between this class and
            // the monitor segment shows up only in IsValidContract.
            var endpoint = new PcmoverControlEndpoint { Uri = new Uri("net.tcp://pc2/pcmoverservice/v2.0041/monitor") };
            Assert.False(endpoint.IsValidContract);
        }
    }
}
