/*
 * Runs PcmoverEngine in process and checks, through its events, how it drives app inventory,
 * discovery, listening and shutdown. Each engine is built under a synchronization context that
 * runs posted callbacks at once, so activity changes land in the per-test queue in the order they
 * were raised, and tests read that queue filtered by activity type. Asynchronous work is awaited
 * through WaitFor, which polls a condition for up to ten seconds, and most tests end with
 * ShutdownPcmoverAppAsync.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Service;
using Xunit;

namespace Elretra.Tests.Engine
{
    /// <summary>
    /// Elretra.Pcmover.Service's in-process PcmoverEngine on the engine stand-in (PcmoverManager of stubs/PcmoverService).
    /// </summary>
    public class PcmoverEngineWrapperTests
    {
        /// <summary> Runs what is posted at once, on the poster's thread, so that events come in order. </summary>
        private class InlineContext : SynchronizationContext
        {
            /// <summary>
            /// With no queueing, a handler runs before Post returns, so the order of the queue is
            /// the order of the engine's posts.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }

        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so each test starts with an
        /// empty queue.
        /// </summary>
        private readonly ConcurrentQueue<ActivityInfo> _changes = new ConcurrentQueue<ActivityInfo>();

        /// <summary> An engine built under InlineContext, whose activity changes go to _changes. </summary>
        private PcmoverEngine NewEngine()
        {
            var old = SynchronizationContext.Current;
            // Whatever the engine reads from SynchronizationContext.Current while it is
            // constructed is the inline context; the finally block puts back the previous context
            // even if the constructor throws.
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            try
            {
                var engine = new PcmoverEngine();
                engine.ActivityInfoChangedEvents += (sender, info) => _changes.Enqueue(info);
                return engine;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        /// <summary>
        /// Returns a snapshot list, so events that come later do not change a list already taken.
        /// </summary>
        private List<ActivityInfo> Changes(ActivityType type) => _changes.Where(c => c.Type == type).ToList();

        /// <summary>
        /// SpinUntil returns false after 10000 ms, which fails the test instead of hanging it.
        /// </summary>
        private static void WaitFor(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 10000));

        [Fact]
        public async Task Init_RunsThisMachinesInventoryToItsRolesDepthThenStops()
        {
            var engine = NewEngine();
            Assert.True(await engine.Init());
            // Init returns before the inventory finishes, so the test waits for the completion
            // flag.
            WaitFor(() => engine.IsThisMachineAppInventoryComplete);

            Assert.Equal(AppInventoryAmount.OldComputer, engine.ThisMachineAppInventoryRequirement);
            var inventory = Changes(ActivityType.AppInventory);
            Assert.Equal(ActivityState.Success, inventory.Last().State);

            // The new computer's role needs less than is done, so no scan starts again.
            engine.ThisMachineIsOld = false;
            // Switching the role to new keeps the inventory complete, and the unchanged count
            // shows that no further inventory activity event came.
            Assert.True(engine.IsThisMachineAppInventoryComplete);
            Assert.Equal(inventory.Count, Changes(ActivityType.AppInventory).Count);
            await engine.ShutdownPcmoverAppAsync();
        }

        [Fact]
        public async Task StartDiscovery_WhileOneStops_StartsAnotherOnceItHasStopped()
        {
            var engine = NewEngine();
            await engine.Init();
            int first = engine.StartDiscovery("transfer");
            int whileStopping = 0;
            // Subscribed after the first start, so this handler sees only the events of the stop.
            engine.ActivityInfoChangedEvents += (sender, info) =>
            {
                if (info.Handle == first && info.State == ActivityState.CancelPending)
                {
                    // Starting a discovery while the first is still stopping returns the first's
                    // handle, as the assertion below checks.
                    whileStopping = engine.StartDiscovery("transfer");
                }
            };
            engine.StopDiscovery();
            // Four discovery changes are expected: Active, CancelPending and Failure of the first,
            // then Active of the one started after it ended.
            WaitFor(() => Changes(ActivityType.Discovery).Count == 4);

            Assert.Equal(first, whileStopping);
            var discovery = Changes(ActivityType.Discovery);
            Assert.Equal(new[] { ActivityState.Active, ActivityState.CancelPending, ActivityState.Failure }, discovery.Take(3).Select(c => c.State).ToArray());
            Assert.All(discovery.Take(3), c => Assert.Equal(first, c.Handle));
            // The deferred start gets a new handle and begins only after the first has reported
            // Failure.
            Assert.NotEqual(first, discovery[3].Handle);
            Assert.Equal(ActivityState.Active, discovery[3].State);
            await engine.ShutdownPcmoverAppAsync();
        }

        [Fact]
        public async Task StartListenActivity_SetsThePasswordOnTheNetworkMethod_AndKeepsOneListener()
        {
            var engine = NewEngine();
            await engine.Init();
            int listen = engine.StartListenActivity(new List<TransferMethodEnum> { TransferMethodEnum.Network, TransferMethodEnum.Usb }, "transfer", "secret");

            Assert.Contains(_changes, c => c.Handle == listen && c.Type == ActivityType.Listen && c.State == ActivityState.Active);
            var methods = engine.Service.GetActivityTransferMethodHandles(listen).ToList();
            Assert.Equal(2, methods.Count);
            // As the assertions expect, the first handle is the Network method carrying the
            // password and the second, Usb, has no network info.
            Assert.Equal("secret", engine.Service.GetNetworkTransferMethodInfo(methods[0]).Password);
            Assert.Null(engine.Service.GetNetworkTransferMethodInfo(methods[1]));

            // A second call while listening returns the existing handle and raises no new Listen
            // change, whatever methods and password it passes.
            Assert.Equal(listen, engine.StartListenActivity(new List<TransferMethodEnum> { TransferMethodEnum.SSL }, "other", "other"));
            Assert.Single(Changes(ActivityType.Listen));
            await engine.ShutdownPcmoverAppAsync();
        }

        [Fact]
        public async Task ActivityChangesAndProgress_ReachTheEngineEvents()
        {
            var engine = NewEngine();
            var progress = new ConcurrentQueue<ProgressInfo>();
            engine.AppInventoryProgressEvents += (sender, p) => progress.Enqueue(p);
            await engine.Init();
            WaitFor(() => engine.IsThisMachineAppInventoryComplete);

            var inventory = Changes(ActivityType.AppInventory);
            Assert.Equal(ActivityState.Active, inventory.First().State);
            Assert.True(inventory.Last().IsDone);
            // Progress arrives on its own event, apart from the activity changes.
            Assert.NotEmpty(progress);
            await engine.ShutdownPcmoverAppAsync();
        }

        [Fact]
        public async Task ShutdownPcmoverAppAsync_LetsGoOfTheEngine_AndIgnoresItsLaterCallbacks()
        {
            var engine = NewEngine();
            await engine.Init();
            engine.StartDiscovery("transfer");
            await engine.ShutdownPcmoverAppAsync();

            // Shutdown clears both Service and ThisMachine.
            Assert.Null(engine.Service);
            Assert.Null(engine.ThisMachine);
            // The running discovery is never seen stopping: no CancelPending change reaches the
            // handlers after shutdown.
            Assert.DoesNotContain(_changes, c => c.State == ActivityState.CancelPending);
            // A second shutdown must complete without throwing.
            await engine.ShutdownPcmoverAppAsync();
        }

        [Fact]
        public void EngineLogData_GoesToTheEngine()
        {
            var engine = NewEngine();
            var data = new EngineLogData();
            engine.EngineLogData = data;
            Assert.Same(data, engine.EngineLogData);
            // NetworkStats is available even on an engine that was never initialized.
            Assert.NotNull(engine.NetworkStats);
        }
    }
}
