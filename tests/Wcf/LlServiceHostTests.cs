/*
 * Hosts a fake loader service on a free loopback port and calls it through the loader client,
 * checking that the hosting helper returns an opened host with only the test's endpoint.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverLoad.Proxies;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Xunit;

namespace Elretra.Tests.Wcf
{
    public class LlServiceHostTests
    {
        /// <summary>
        /// Single instance mode lets the host use the FakeLoader object handed to it.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class FakeLoader : IPcmoverLoaderService
        {
            public LoaderInfo GetLoaderInfo(LoaderInfoFlags flags) =>
                new LoaderInfo { MachineName = "fake", State = LoadState.Loaded, ValidProperties = flags };

            public LoadResult Load(IDictionary environment) => LoadResult.Success;

            public LoadResult Unload() => LoadResult.Success;

            public bool UninstallLoader() => true;
        }

        /// <summary>
        /// Lets the system assign an unused loopback port, reads it, then releases it; the unified
        /// manager tests also use it.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void HostOpensTcpEndpointAndLoaderClientCallsThroughIt()
        {
            var port = FreePort();
            var endpoint = new PcmoverLoaderServiceEndpoint { Host = "127.0.0.1" };
            // Overrides the net.tcp port, so the endpoint no longer uses its default.
            endpoint.SetPort(Uri.UriSchemeNetTcp, port);

            var host = LlServiceHost.CreateHost(() =>
            {
                var h = new PcmoverLoaderServiceServiceHost(new FakeLoader(), new LlTraceSource("Test"));
                // Cleared so the host listens only on the test's endpoint, which the
                // single-endpoint assertion checks.
                h.Endpoints.Clear();
                h.Endpoints.Add(endpoint);
                return h;
            }, true);
            try
            {
                Assert.Equal(CommunicationState.Opened, host.State);
                Assert.Single(host.Description.Endpoints);

                var client = new PcmoverLoaderClient<IPcmoverLoaderService>(endpoint.Binding, endpoint.EndpointAddress);
                try
                {
                    var info = client.GetLoaderInfo(LoaderInfoFlags.RebootPending);
                    // Name and state come from FakeLoader and the flags are echoed, so the reply
                    // came from the hosted object.
                    Assert.Equal(("fake", LoadState.Loaded, LoaderInfoFlags.RebootPending), (info.MachineName, info.State, info.ValidProperties));
                }
                finally
                {
                    client.Abort();
                }
            }
            finally
            {
                // Abort tears the host down without waiting for open sessions to close.
                host.Abort();
            }
        }
    }
}
