/*
 * Runs the unified manager's service host on loopback net.tcp and drives it through real clients.
 * A subclass exposes the manager's endpoint-found and endpoint-lost handlers so a test can stand
 * in for discovery, and a fake loader UI hosted on a free port answers the calls forwarded to it.
 * The first test checks that loader calls fault until a loader UI is found, that finding one
 * notifies subscribed clients and changes the available contracts, and that calls then reach the
 * fake. The second checks that control goes to one client and is refused to another.
 */
using System;
using System.Collections;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Xml;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.PcmoverUnified.Contracts;
using Elretra.PcmoverUnified.Infrastructure;
using Elretra.PcmoverUnified.Proxies;
using Elretra.PcmoverUnified.Service;
using Elretra.Service.Contracts;
using Elretra.Tests.Wcf;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Xunit;

namespace Elretra.Tests.Unified
{
    public class UnifiedManagerTests
    {
        /// <summary> The manager as the service creates it; the test plays discovery's part. </summary>
        private class DiscoveredUnifiedManager : UnifiedManager
        {
            /// <summary>
            /// Calls the protected handler directly, as if discovery had reported the endpoint.
            /// </summary>
            public void Found(EndpointDiscoveryMetadata metadata) => OnEndpointFound(metadata);

            public void Lost(EndpointDiscoveryMetadata metadata) => OnEndpointLost(metadata);
        }

        /// <summary>
        /// Single instance mode lets the host use the one FakeLoaderUi object passed to it.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class FakeLoaderUi : IPcmoverLoaderUi
        {
            /// <summary>
            /// Echoes the requested flags, so a caller can tell its call arrived with them.
            /// </summary>
            public LoaderInfo GetLoaderInfo(LoaderInfoFlags flags) => new LoaderInfo { MachineName = "ui-loader", ValidProperties = flags };

            public LoadResult Load(IDictionary environment) => LoadResult.Success;

            public LoadResult Unload() => LoadResult.Success;

            public bool UninstallLoader() => true;
        }

        private static PcmoverUnifiedEndpoint UnifiedEndpoint()
        {
            var endpoint = new PcmoverUnifiedEndpoint { Host = "127.0.0.1" };
            // The binding type sets the address scheme, here net.tcp; the endpoint keeps its
            // default port and path.
            endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
            return endpoint;
        }

        private static PcmoverUnifiedClient Connect(UnifiedCallbackRecorder callback)
        {
            var endpoint = UnifiedEndpoint();
            // The InstanceContext holds the callback object that the service calls back into.
            var client = new PcmoverUnifiedClient(new InstanceContext(callback), endpoint.Binding, endpoint.EndpointAddress);
            client.Open();
            return client;
        }

        [Fact]
        public void LoaderUiFoundIsAnnouncedAndServesLoaderCalls()
        {
            var manager = new DiscoveredUnifiedManager();
            var host = manager.CreateServiceHost();
            var loaderEndpoint = new PcmoverLoaderUiEndpoint();
            loaderEndpoint.SetPort(Uri.UriSchemeNetTcp, LlServiceHostTests.FreePort());
            var loaderHost = LlServiceHost.CreateHost(() =>
            {
                var h = new PcmoverLoaderUiServiceHost(new FakeLoaderUi(), null);
                // The host's configured endpoints are replaced by the one on the free port, so the
                // discovery metadata below points at a listener that exists.
                h.Endpoints.Clear();
                h.Endpoints.Add(loaderEndpoint);
                return h;
            }, true);
            var client = Connect(new UnifiedCallbackRecorder());
            // Events between calls reach a duplex channel under Mono, but not a ClientBase such as
            // PcmoverUnifiedClient, so the subscriber is a plain duplex channel.
            var callback = new UnifiedCallbackRecorder();
            var endpoint = UnifiedEndpoint();
            var subscriber = new DuplexChannelFactory<IPcmoverUnified>(new InstanceContext(callback), endpoint.Binding, endpoint.EndpointAddress).CreateChannel();
            try
            {
                // While no loader is known, no contract is available.
                Assert.Equal(AvailablePcmoverContracts.None, client.GetAvailableContracts());
                // Registers this channel for monitor callbacks, through which the contract change
                // below arrives.
                subscriber.ConfigureMonitorCallbacksUnified(CallbackState.Monitor);
                // Loader calls fault instead of returning while nothing has been found.
                var noLoader = Assert.ThrowsAny<FaultException>(() => ((IPcmoverLoaderBase)client).GetLoaderInfo(LoaderInfoFlags.Base));
                Assert.Contains("LoaderClient requested with no loader available", noLoader.Message);

                // Discovery reports the loader UI's net.tcp endpoint on this machine.
                var metadata = new EndpointDiscoveryMetadata { Address = loaderEndpoint.EndpointAddress };
                // The contract name, qualified by the contracts' namespace, is what marks this
                // endpoint as a loader UI.
                metadata.ContractTypeNames.Add(new XmlQualifiedName(nameof(IPcmoverLoaderUi), ContractConstants.Namespace));
                manager.Found(metadata);

                // The change arrives on the subscriber asynchronously, so the test waits up to ten
                // seconds rather than checking at once.
                Assert.True(callback.ContractChanges.TryTake(out var changed, TimeSpan.FromSeconds(10)));
                Assert.Equal(AvailablePcmoverContracts.PcmoverLoaderUi, changed);
                Assert.Equal(AvailablePcmoverContracts.PcmoverLoaderUi, client.GetAvailableContracts());
                var info = ((IPcmoverLoaderBase)client).GetLoaderInfo(LoaderInfoFlags.CreationTime);
                // The name comes from FakeLoaderUi and the flags are the ones passed in, so the
                // call went through the manager to the fake.
                Assert.Equal(("ui-loader", LoaderInfoFlags.CreationTime), (info.MachineName, info.ValidProperties));
            }
            finally
            {
                // Abort rather than Close, so cleanup neither waits nor throws on channels left
                // faulted by the expected faults.
                client.Abort();
                ((ICommunicationObject)subscriber).Abort();
                loaderHost.Abort();
                host.Abort();
            }
        }

        [Fact]
        public void OnlyOneClientControlsAndOthersAreRefused()
        {
            var manager = new DiscoveredUnifiedManager();
            var host = manager.CreateServiceHost();
            var first = Connect(new UnifiedCallbackRecorder());
            var second = Connect(new UnifiedCallbackRecorder());
            try
            {
                // The first takes control here; passing it on to PCmover fails, as no PCmover is known.
                var noPcmover = Assert.ThrowsAny<FaultException>(() => ((IPcmoverControl)first).BecomeController(CallbackState.Control));
                Assert.Contains("trying to connect to PCmover", noPcmover.Message);

                // The first client already holds control, so the second client's request returns
                // false instead of faulting.
                Assert.False(((IPcmoverControl)second).BecomeController(CallbackState.Control));
                // Control operations from a client without control fault, and the message names
                // the refused operation.
                var refused = Assert.ThrowsAny<FaultException>(() => ((IPcmoverControl)second).DeleteActivity(1));
                Assert.Contains("DeleteActivity", refused.Message);
                Assert.DoesNotContain("PCmover at", refused.Message);
            }
            finally
            {
                first.Abort();
                second.Abort();
                host.Abort();
            }
        }
    }
}
