using System;
using System.Collections;
using System.ServiceModel;
using System.ServiceModel.Description;
using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;
using Elretra.Pcmover.Hosts.RemotePcmoverLoader;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverLoad.Proxies;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.Tests.Wcf;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Xunit;

namespace Elretra.Tests.Loader
{
    public class RemotePcmoverLoadManagerTests
    {
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class FakeLoaderService : IPcmoverLoaderService
        {
            public IDictionary LoadEnvironment;
            public LoaderInfoFlags InfoFlags;
            public int FailingUnloads;

            public LoaderInfo GetLoaderInfo(LoaderInfoFlags flags)
            {
                InfoFlags = flags;
                return new LoaderInfo { MachineName = "fake", IsService = true, State = LoadState.Loaded, ValidProperties = flags };
            }

            public LoadResult Load(IDictionary environment)
            {
                LoadEnvironment = environment;
                return LoadResult.Success;
            }

            public LoadResult Unload()
            {
                if (FailingUnloads > 0)
                {
                    FailingUnloads--;
                    throw new FaultException("unload failed");
                }

                return LoadResult.Success;
            }

            public bool UninstallLoader() => false;
        }

        private class FakeNotify : IServiceNotify
        {
            public int Started, Stopped, Uninstalled;

            public void OnServiceStarted() => Started++;

            public void OnServiceStopped() => Stopped++;

            public void OnLoaderUninstalled() => Uninstalled++;
        }

        /// <summary> The manager with its loader proxy on net.tcp instead of its fixed net.pipe address. </summary>
        private class TcpRemotePcmoverLoadManager : RemotePcmoverLoadManager
        {
            private readonly LlEndpoint _endpoint;

            public TcpRemotePcmoverLoadManager(IServiceNotify notify, LlEndpoint endpoint)
                : base(notify, new LlTraceSource("Test"))
            {
                _endpoint = endpoint;
            }

            protected override PcmoverLoaderClient<IPcmoverLoaderService> CreateLoadProxy() =>
                new PcmoverLoaderClient<IPcmoverLoaderService>(_endpoint.Binding, _endpoint.EndpointAddress);
        }

        [Fact]
        public void ForwardsLoaderCallsAndReportsStoppedAfterSecondFailure()
        {
            var endpoint = new PcmoverLoaderServiceEndpoint { Host = "127.0.0.1" };
            endpoint.SetPort(Uri.UriSchemeNetTcp, LlServiceHostTests.FreePort());
            var service = new FakeLoaderService();
            var host = LlServiceHost.CreateHost(() =>
            {
                var h = new PcmoverLoaderServiceServiceHost(service, new LlTraceSource("Test"));
                h.Endpoints.Clear();
                h.Endpoints.Add(endpoint);
                // One session at a time: Mono's listener then takes the retry's connection only once the
                // closed session is gone. Else it may take it while the closed session is still listed,
                // fail on that session's closed socket and drop the connection, whose open then waits
                // for ever.
                h.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1 });
                return h;
            }, true);
            var notify = new FakeNotify();
            // Called as the window does; CreateServiceHost is left out, as it would host the UI
            // endpoint on its fixed port on this machine's name. So the first call finds no proxy
            // and builds one through the retry.
            IPcmoverLoaderUi manager = new TcpRemotePcmoverLoadManager(notify, endpoint);
            try
            {
                Assert.Equal(LoadResult.Success, manager.Load(new Hashtable { ["PCMOVER_TEST"] = "1" }));
                Assert.Equal("1", service.LoadEnvironment["PCMOVER_TEST"]);

                // The environment is this process's, not asked of the service.
                var info = manager.GetLoaderInfo(LoaderInfoFlags.RebootPending | LoaderInfoFlags.EnvironmentVariables);
                Assert.Equal(LoaderInfoFlags.RebootPending, service.InfoFlags);
                Assert.Equal(("fake", false, LoaderInfoFlags.RebootPending | LoaderInfoFlags.EnvironmentVariables),
                    (info.MachineName, info.IsService, info.ValidProperties));
                Assert.Equal(Environment.GetEnvironmentVariables().Count, info.EnvironmentVariables.Count);

                // One failure is retried with a new proxy.
                service.FailingUnloads = 1;
                Assert.Equal(LoadResult.Success, manager.Unload());
                Assert.Equal(0, notify.Stopped);

                // When the retry fails too, the service is reported stopped. (Not by aborting the
                // host: Mono's listener may still accept, and the new channel then waits for ever.)
                service.FailingUnloads = 2;
                Assert.Equal(LoadResult.Error, manager.Unload());
                Assert.Equal((0, 1), (notify.Started, notify.Stopped));
                Assert.NotNull(((RemotePcmoverLoadManager)manager).LastException);
            }
            finally
            {
                host.Abort();
            }
        }
    }
}
