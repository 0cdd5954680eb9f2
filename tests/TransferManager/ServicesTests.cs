/*
 * Checks the transfer manager's endpoint model and one live connection. PcmoverEndpointAddress
 * types an endpoint from its discovery metadata by contract name and namespace, or from a bare
 * address by its path. PcmoverEndpoints raises PropertyChanged when its unified endpoint is
 * removed. The last test starts the engine executable from the test output folder, through mono
 * when the Mono runtime is present. It then polls PcmoverWcf until the query endpoint connects,
 * reads the status, and stops discovery and the process in a finally block.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Xml;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Prism.Events;
using TransferManager.Infrastructure;
using TransferManager.PcmMonitors.Computers;
using TransferManager.Services;
using Xunit;

namespace Elretra.Tests.TransferManager
{
    /// <summary> The real services' side: endpoints as discovery reports them, and a connection through PcmoverWcf. </summary>
    public class ServicesTests
    {
        [Fact]
        public void EndpointsAreTypedByTheirContractOrTheirAddress()
        {
            // A contract name under this namespace makes a control endpoint; the same name under
            // another namespace makes the address invalid.
            var control = new EndpointDiscoveryMetadata { Address = new EndpointAddress("net.tcp://ibm370:29719/pcmoverservice/v2.0041/control") };
            control.ContractTypeNames.Add(new XmlQualifiedName("IPcmoverControl", "http://elretra.com/services/contracts/v2.0041"));
            var other = new EndpointDiscoveryMetadata { Address = control.Address };
            other.ContractTypeNames.Add(new XmlQualifiedName("IPcmoverControl", "http://tempuri.org/"));

            Assert.Equal(PcmoverEndpointType.PcmoverControl, new PcmoverEndpointAddress(control).Type);
            Assert.False(new PcmoverEndpointAddress(other).IsValid);
            // Without metadata the type comes from the address path; here
            // .../pcmoverloaderservice/.../load gives LoaderService.
            var loader = new PcmoverEndpointAddress(new EndpointAddress("net.tcp://ibm370:29724/pcmoverloaderservice/v2.0041/load"));
            Assert.Equal(PcmoverEndpointType.LoaderService, loader.Type);
            var relay = new PcmoverEndpointAddress(new EndpointAddress("sb://relays.example/DELL1266/pcmoverunified/v2.0041/unified"));
            Assert.Equal(PcmoverEndpointType.Unified, relay.Type);
            Assert.Equal("DELL1266", relay.HostName);
        }

        [Fact]
        public void LosingAUnifiedEndpointTellsTheMonitor()
        {
            var endpoints = new PcmoverEndpoints();
            var unified = new PcmoverEndpointAddress(PcmoverEndpointType.Unified, new EndpointAddress("net.tcp://dell1266:29725/pcmoverunified/v2.0041/unified"));
            endpoints.Set(unified);
            string changed = null;
            // Keeps only the first property name raised; the test expects UnifiedEndpoint.
            endpoints.PropertyChanged += (s, e) => changed = changed ?? e.PropertyName;

            endpoints.Remove(unified);

            Assert.Equal(nameof(PcmoverEndpoints.UnifiedEndpoint), changed);
            Assert.False(endpoints.HasAny);
        }

        [Fact]
        public void AQueryConnectionReadsTheStatusOfThePcmoverEngineOverTcp()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var exe = Path.Combine(folder, "PcmoverEngine.exe");
            // The folder is quoted so that a path with spaces stays one argument.
            var args = $"\"{folder}\" \"\" \"\" 0 0";
            var mono = Type.GetType("Mono.Runtime") != null;
            // Under Mono the mono launcher runs the exe, whose path goes first in its arguments;
            // UseShellExecute false starts the process directly.
            var engine = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? $"\"{exe}\" {args}" : args) { UseShellExecute = false });
            var wcf = new PcmoverWcf(new EventAggregator(), new LlTraceSource("ServicesTests"));
            try
            {
                var endpoint = new PcmoverQueryEndpoint { Host = "127.0.0.1" };
                endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
                IPcmoverQueryConnection connection;
                // Retries every 200 ms while ConnectToPcmoverQueryAsync yields null and fails
                // after 30 seconds; .Result blocks on each attempt.
                for (var deadline = DateTime.UtcNow.AddSeconds(30); (connection = wcf.ConnectToPcmoverQueryAsync(endpoint.EndpointAddress).Result) == null; Thread.Sleep(200))
                {
                    Assert.True(DateTime.UtcNow < deadline, "The engine's query endpoint did not open");
                }

                using (connection)
                {
                    var status = connection.QueryInterface.GetPcmoverStatus();
                    // A freshly started engine reports Idle and no controller.
                    Assert.Equal(PcmoverState.Idle, status.State);
                    Assert.False(status.HasController);
                }
            }
            finally
            {
                // Runs even when an assertion fails. The engine is killed only if it is still
                // running, then awaited so it does not outlive the test.
                wcf.StopDiscovery();
                if (!engine.HasExited)
                {
                    engine.Kill();
                }
                engine.WaitForExit();
            }
        }
    }
}
