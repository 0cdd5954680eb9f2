/*
 * Tests that drive the mock PCmover services end to end. StartMock builds a Unity container with
 * the shared EventAggregator and configuration, runs MockServicesModule, and copies every
 * EndpointFound event into _found. Found then looks endpoints up in _found by upper-cased host and
 * type. Load and Control connect through those endpoints, and PrepareTransfer chains them to bring
 * an old and a new simulated computer up to a created transfer activity. StartMock must run before
 * Found, because _found is filled only through the subscription StartMock makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using Prism.Events;
using TransferManager.Infrastructure;
using TransferManager.MockServices;
using TransferManager.PcmMonitors.Computers;
using Unity;
using Xunit;
using static TransferManager.Infrastructure.DiscoveryEvents;
using static TransferManager.Infrastructure.PcmServiceEvents;

namespace Elretra.Tests.TransferManager
{
    /// <summary> The /mock simulation, through the IPcmoverWcf the MockServices module registers. </summary>
    public class MockServicesTests
    {
        /// <summary> The options of "/mock": the simulated delays divided to nothing. </summary>
        private class MockConfiguration : ITransferManagerConfiguration
        {
            public bool UseMock => true;
            public bool UseTransferManager => true;
            public bool UsePolicyManager => false;
            public string WorkFolder => System.IO.Path.GetTempPath();
            public int SimulatorSpeed => 1000000;
            public PcmoverEdition PcmoverEngineEdition => PcmoverEdition.Enterprise;
        }

        /// <summary>
        /// One trace source for every test; it is registered in the container and passed to every
        /// callback and analysis below.
        /// </summary>
        private static readonly LlTraceSource Ts = new LlTraceSource("MockServicesTests");

        private readonly EventAggregator _ea = new EventAggregator();
        /// <summary>
        /// Lock-guarded because events are added on whichever thread publishes them, while the
        /// tests read the list on their own thread.
        /// </summary>
        private readonly List<PcmoverEndpointAddress> _found = new List<PcmoverEndpointAddress>();

        /// <summary> The simulated computers, found by their loader endpoints as the program starts. </summary>
        private IPcmoverWcf StartMock()
        {
            // Subscribing before the module initializes, on the publisher thread and with the
            // subscriber kept alive, makes sure that endpoints published during Initialize are
            // already in _found when StartMock returns.
            _ea.GetEvent<EndpointFound>().Subscribe(e => { lock (_found) _found.Add(e); }, ThreadOption.PublisherThread, true);
            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(_ea);
            container.RegisterInstance(Ts);
            var config = new MockConfiguration();
            container.RegisterInstance<ITransferManagerConfiguration>(config);
            // Initialize must run before Resolve, since it is what registers the IPcmoverWcf.
            new MockServicesModule(container, config).Initialize();
            return container.Resolve<IPcmoverWcf>();
        }

        private EndpointAddress Found(string host, PcmoverEndpointType type)
        {
            // Single throws on no match or on several matches, so each host must publish exactly
            // one endpoint of each type; callers pass the host in upper case because HostName is
            // upper-cased before comparing.
            lock (_found) return _found.Single(e => e.HostName.ToUpper() == host && e.Type == type).Address;
        }

        private void Load(IPcmoverWcf wcf, string host)
        {
            // Result blocks until the connection is made; the using disposes the loader connection
            // once the load has been checked.
            using (var loader = wcf.ConnectToLoaderUiAsync(Found(host, PcmoverEndpointType.LoaderUi)).Result)
            {
                // The monitors' first question: a PCmover that is not reachable makes the computer unselectable.
                Assert.True(loader.LoaderInterface.GetLoaderInfo(Elretra.PcmoverLoad.Contracts.LoaderInfoFlags.GetMachineInfo).IsPcmoverAccessible);
                // A load with a null argument must report Success before the computer's PCmover
                // endpoints are used.
                Assert.Equal(Elretra.PcmoverLoad.Contracts.LoadResult.Success, loader.LoaderInterface.Load(null));
            }
        }

        /// <summary>
        /// The connection is not disposed: the control interface stays open for the rest of the
        /// test, and its callback publishes on the shared aggregator.
        /// </summary>
        private IPcmoverControl Control(IPcmoverWcf wcf, string host) =>
            wcf.ConnectToPcmoverControlAsync(Found(host, PcmoverEndpointType.PcmoverControl), new PcmoverControlCallback(null, _ea, Ts)).Result.ControlInterface;

        private static ActivityInfo WaitDone(IPcmoverControl control, int handle)
        {
            // Polls every 20 ms for up to 60 seconds. On timeout it returns the last, unfinished
            // info, so callers detect a timeout through their asserts on State or IsDone.
            for (var deadline = DateTime.UtcNow.AddSeconds(60); ; Thread.Sleep(20))
            {
                var info = control.GetActivityInfo(handle);
                if (info.IsDone || DateTime.UtcNow > deadline) return info;
            }
        }

        private static ActivityInfo Start(IPcmoverControl control, ActivityInfo created)
        {
            // A zero handle means creation failed; asserting here stops StartActivity from being
            // called on it.
            Assert.NotEqual(0, created.Handle);
            return control.StartActivity(created.Handle);
        }

        /// <summary>
        /// The old computer (IBM370) inventories and listens; the new one (DELL1266) takes its
        /// snapshot and creates the fill task and the transfer activity. Returns both controls and
        /// the transfer activity's handle.
        /// </summary>
        private (IPcmoverControl oldPc, IPcmoverControl newPc, int transfer) PrepareTransfer(IPcmoverWcf wcf)
        {
            Load(wcf, "IBM370");
            Load(wcf, "DELL1266");
            var oldPc = Control(wcf, "IBM370");
            Assert.True(oldPc.BecomeController(CallbackState.Register));
            // A second connection to the same computer is refused controller rights while the
            // first one holds them.
            Assert.False(Control(wcf, "IBM370").BecomeController(CallbackState.Register));
            Assert.Equal(PcmoverState.Initialized, oldPc.InitPcmoverApp(new InitPcmoverData()));
            Assert.Equal("IBM370", oldPc.GetDefaultCertificateName());
            // The full application inventory of the old computer must succeed before it starts
            // listening.
            var inventory = Start(oldPc, oldPc.CreateAppInventoryActivity(oldPc.GetThisMachine().Handle, AppInventoryAmount.Full));
            Assert.Equal(ActivityState.Success, WaitDone(oldPc, inventory.Handle).State);
            // The listen activity is started but not awaited; the analysis test later waits for it
            // to finish after the transfer.
            Start(oldPc, oldPc.CreateListenActivity(new[] { oldPc.CreateTransferMethod(TransferMethodEnum.Network) }, "id"));

            var newPc = Control(wcf, "DELL1266");
            Assert.True(newPc.BecomeController(CallbackState.Register));
            newPc.InitPcmoverApp(new InitPcmoverData());
            var network = newPc.CreateTransferMethod(TransferMethodEnum.Network);
            // The network method is pointed at the old computer, so the snapshot is taken from
            // IBM370.
            Assert.True(newPc.SetNetworkTransferMethodInfo(network, new NetworkTransferMethodInfo { Target = "IBM370" }));
            var snapshot = Start(newPc, newPc.CreateGetSnapshotActivity(network));
            Assert.Equal(ActivityState.Success, WaitDone(newPc, snapshot.Handle).State);
            // The snapshot must add exactly one machine of type Snapshot, which becomes the fill
            // task's source.
            var oldMachine = newPc.GetAllMachineData().Single(m => m.Type == MachineType.Snapshot);
            // A nonzero handle is taken as success for the fill task from the old snapshot to this
            // machine.
            var fill = newPc.CreateFillTask(oldMachine.Handle, newPc.GetThisMachine().Handle, network, null);
            Assert.NotEqual(0, fill);
            var transfer = newPc.CreateTransferActivity(new TransferActivityParameters { TransferMethodHandle = network, FillTaskHandle = fill });
            Assert.NotEqual(0, transfer.Handle);
            return (oldPc, newPc, transfer.Handle);
        }

        [Fact]
        public void StartingDiscoveryPublishesTheComputersEndpointsWithTheTypesTheMonitorsFile()
        {
            var wcf = StartMock();
            var dell = new PcmoverEndpoints();
            // Both simulated computers are published during StartMock; sorting makes the check
            // independent of publication order.
            Assert.Equal(new[] { "DELL1266", "IBM370" }, _found.Select(e => e.HostName.ToUpper()).OrderBy(h => h));
            Load(wcf, "DELL1266");

            // The DELL endpoints are read after the load, so any endpoint published during the
            // load is included.
            foreach (var endpoint in _found.Where(e => e.HostName.ToUpper() == "DELL1266"))
            {
                // Set files each endpoint under its own type, which the following asserts check
                // one by one.
                dell.Set(endpoint);
            }
            Assert.True(dell.HasLoaderEndpoint);
            Assert.NotNull(dell.PcmoverQueryEndpoint);
            Assert.NotNull(dell.PcmoverMonitorEndpoint);
            Assert.NotNull(dell.PcmoverControlEndpoint);
            // Every published endpoint must also be known to the service itself.
            Assert.Equal(_found.Count, wcf.GetKnownEndpoints().Count());
        }

        /// <summary> The designer's instance has no event aggregator: its endpoints still come and go. </summary>
        [Fact]
        public void AnInstanceWithoutAnEventAggregatorAddsAndRemovesEndpoints()
        {
            // Built directly, without the container or an aggregator.
            var wcf = new MockPcmoverWcf();
            var loader = new EndpointAddress("net.tcp://host1:29724/loader");
            wcf.AddEndpoint(PcmoverEndpointType.LoaderUi, loader);
            // Adding the same address twice leaves a single known endpoint.
            wcf.AddEndpoint(PcmoverEndpointType.LoaderUi, loader);
            Assert.Single(wcf.GetKnownEndpoints());
            // The upper-case host name removes an endpoint whose address names "host1", so the
            // host match here ignores case.
            wcf.RemoveHostEndpoints("HOST1");
            Assert.Empty(wcf.GetKnownEndpoints());
        }

        [Fact]
        public void AControllerRunsATransferActivityWhoseProgressReachesItsEndThroughTheMonitor()
        {
            var wcf = StartMock();
            var ended = new ManualResetEventSlim();
            var done = new ManualResetEventSlim();
            var (_, newPc, transfer) = PrepareTransfer(wcf);
            // Both subscriptions are made before the monitor registers and the activity starts, so
            // no event can be missed.
            _ea.GetEvent<MonitorProgress>().Subscribe(p =>
            {
                if (p.ActivityInfo.Handle == transfer && p.ProgressInfo.Percentage == 100) ended.Set();
            }, ThreadOption.PublisherThread, true);
            _ea.GetEvent<MonitorActivityChanged>().Subscribe(c =>
            {
                if (c.Data.Handle == transfer && c.Data.IsDone) done.Set();
            }, ThreadOption.PublisherThread, true);
            // The test expects this monitor callback to publish MonitorProgress and
            // MonitorActivityChanged on the shared aggregator.
            var monitor = wcf.ConnectToPcmoverMonitorAsync(Found("DELL1266", PcmoverEndpointType.PcmoverMonitor), new PcmoverMonitorCallback(_ea, Ts)).Result;
            monitor.MonitorInterface.ConfigureMonitorCallbacks(CallbackState.Register);

            newPc.StartActivity(transfer);

            // Each wait allows up to 60 seconds; because of the short-circuit, the progress wait
            // is skipped if completion never arrives.
            Assert.True(done.Wait(60000) && ended.Wait(60000));
            Assert.Equal(ActivityState.Success, newPc.GetActivityInfo(transfer).State);
            // After the transfer, the new computer still lists a fill task whose destination is
            // itself.
            Assert.Contains(newPc.GetAllTaskData(), t => t.TaskType == PcmTaskType.Fill && t.DestMachineHandle == newPc.GetThisMachine().Handle);
        }

        [Fact]
        public void TheAnalysisTellsEachComputersRoleTypeAndStepFromTheSimulation()
        {
            var wcf = StartMock();
            var (oldPc, newPc, transfer) = PrepareTransfer(wcf);
            // Analyzed before the transfer starts: the listening old computer counts as a Connect
            // transfer that is still Preparing.
            var waiting = new PcmoverServiceAnalysis(new PcmoverServiceData(oldPc), Ts);
            waiting.Analyze();
            Assert.Equal(PcmoverTransferState.TransferRole.OldComputer, waiting.Role);
            Assert.Equal(PcmoverTransferState.TransferTypeEnum.Connect, waiting.TransferType);
            Assert.Equal(PcmoverTransferState.TransferStep.Preparing, waiting.Step);

            newPc.StartActivity(transfer);
            // WaitDone returns even on timeout, so IsDone is asserted explicitly.
            Assert.True(WaitDone(newPc, transfer).IsDone);
            var listen = oldPc.GetAllActivityInfo().Single(a => a.Type == ActivityType.Listen);
            // The old computer's listen activity completes only once the transfer has run, and it
            // must end in Success.
            Assert.Equal(ActivityState.Success, WaitDone(oldPc, listen.Handle).State);

            var oldAnalysis = new PcmoverServiceAnalysis(new PcmoverServiceData(oldPc), Ts);
            var newAnalysis = new PcmoverServiceAnalysis(new PcmoverServiceData(newPc), Ts);
            oldAnalysis.Analyze();
            newAnalysis.Analyze();
            Assert.Equal(PcmoverTransferState.TransferRole.OldComputer, oldAnalysis.Role);
            Assert.Equal(PcmoverTransferState.TransferRole.NewComputer, newAnalysis.Role);
            // Each analysis names the other computer, taken from the simulated transfer.
            Assert.Equal("DELL1266", oldAnalysis.OtherComputerMachineName);
            Assert.Equal("IBM370", newAnalysis.OtherComputerMachineName);
            Assert.All(new[] { oldAnalysis, newAnalysis }, a =>
            {
                // Once both sides are done, the transfer type changes from Connect to PCToPC.
                Assert.Equal(PcmoverTransferState.TransferTypeEnum.PCToPC, a.TransferType);
                Assert.Equal(PcmoverTransferState.TransferStep.Done, a.Step);
            });
        }
    }
}
