/*
 * Hosts a real duplex WCF service over net.tcp on loopback and drives ControlCallbackManager and
 * MonitorCallbackManager through it from two clients. TestService's operations pass each caller's
 * callback channel, and for monitoring its session id, to the managers. TestCallback queues every
 * notification it receives so a test can wait for it. LoopbackDuplexService is a collection
 * fixture shared by both test classes, so manager state left by one test, such as who holds
 * control or is monitoring, carries over to the next.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Elretra.Service.Contracts;
using Elretra.Service.Infrastructure;
using Xunit;

namespace Elretra.Tests.Service
{
    /// <summary>
    /// Required sessions give each client channel its own SessionId, which ConfigureMonitor passes
    /// to the monitor manager.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ITestCallback), SessionMode = SessionMode.Required)]
    public interface ITestService
    {
        [OperationContract]
        bool BecomeController();

        [OperationContract]
        void ControlledOperation();

        [OperationContract]
        void ConfigureMonitor(CallbackState state);
    }

    public interface ITestCallback
    {
        /// <summary>
        /// One-way, so the manager's Call does not wait for a reply from the client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Notify(string text);
    }

    /// <summary>
    /// A duplex service whose operations call the two managers. As on UnifiedManager, exception
    /// details go to the client (Mono passes a plain FaultException's reason on only then).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false)]
    public class TestService : ITestService
    {
        /// <summary>
        /// InstanceContextMode.Single makes both clients call this one instance, so control taken
        /// by A is seen when B calls.
        /// </summary>
        public ControlCallbackManager<ITestCallback> Ccm { get; } = new ControlCallbackManager<ITestCallback>();

        public MonitorCallbackManager<ITestCallback> Mcm { get; } = new MonitorCallbackManager<ITestCallback>(null);

        /// <summary>
        /// The ?. operators cover a missing security context, as the binding uses
        /// SecurityMode.None. The caller's callback channel is what is registered as controller.
        /// </summary>
        public bool BecomeController() =>
            Ccm.SetController(OperationContext.Current.GetCallbackChannel<ITestCallback>(),
                ServiceSecurityContext.Current?.PrimaryIdentity, ServiceSecurityContext.Current?.WindowsIdentity, CallbackState.Control);

        /// <summary>
        /// VerifyControl receives the operation name, which the test expects to find in the fault a
        /// non-controller gets.
        /// </summary>
        public void ControlledOperation() => Ccm.VerifyControl(nameof(ControlledOperation));

        public void ConfigureMonitor(CallbackState state) =>
            Mcm.Configure(state, OperationContext.Current.SessionId, OperationContext.Current.GetCallbackChannel<ITestCallback>());
    }

    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class TestCallback : ITestCallback
    {
        /// <summary>
        /// Notifications arrive on WCF threads, and BlockingCollection lets the test wait for them
        /// with a TryTake timeout.
        /// </summary>
        public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();

        public void Notify(string text) => Received.Add(text);
    }

    /// <summary>
    /// Hosts <see cref="TestService"/> on a free loopback port, with two connected duplex clients
    /// A and B. Shared by the tests below: under the test host, Mono takes seconds to connect each
    /// new client, so they connect once.
    /// </summary>
    public sealed class LoopbackDuplexService : IDisposable
    {
        private readonly ServiceHost _host;
        private readonly DuplexChannelFactory<ITestService> _factoryA;
        private readonly DuplexChannelFactory<ITestService> _factoryB;

        public LoopbackDuplexService()
        {
            // Port 0 makes the OS choose a free port; the listener is stopped again at once, so
            // the host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // No transport security, and short timeouts, so a failed connection does not stall the
            // test run for long.
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                OpenTimeout = TimeSpan.FromSeconds(10),
                SendTimeout = TimeSpan.FromSeconds(10),
                CloseTimeout = TimeSpan.FromSeconds(1),
            };
            var address = $"net.tcp://127.0.0.1:{port}/CallbackManagerTests";

            // Service is set by its property initializer before this body runs, so the host gets
            // the singleton instance.
            _host = new ServiceHost(Service);
            _host.AddServiceEndpoint(typeof(ITestService), binding, address);
            _host.Open();

            // Each factory has its own InstanceContext, so A's and B's notifications land in
            // separate TestCallback queues.
            _factoryA = new DuplexChannelFactory<ITestService>(new InstanceContext(CallbackA), binding, address);
            _factoryB = new DuplexChannelFactory<ITestService>(new InstanceContext(CallbackB), binding, address);
            A = _factoryA.CreateChannel();
            B = _factoryB.CreateChannel();
        }

        public TestService Service { get; } = new TestService();

        public TestCallback CallbackA { get; } = new TestCallback();

        public TestCallback CallbackB { get; } = new TestCallback();

        public ITestService A { get; }

        public ITestService B { get; }

        /// <summary>
        /// Abort skips a graceful close, so disposal does not wait on timeouts; the clients go
        /// first, then the factories, then the host.
        /// </summary>
        public void Dispose()
        {
            ((ICommunicationObject)A).Abort();
            ((ICommunicationObject)B).Abort();
            _factoryA.Abort();
            _factoryB.Abort();
            _host.Abort();
        }
    }

    /// <summary>
    /// ICollectionFixture makes xUnit create one LoopbackDuplexService for all classes in this
    /// collection and dispose it after the last one.
    /// </summary>
    [CollectionDefinition(Name)]
    public class LoopbackDuplexCollection : ICollectionFixture<LoopbackDuplexService>
    {
        public const string Name = "Loopback duplex service";
    }

    [Collection(LoopbackDuplexCollection.Name)]
    public class ControlCallbackManagerTests
    {
        private readonly LoopbackDuplexService _wcf;

        public ControlCallbackManagerTests(LoopbackDuplexService wcf) => _wcf = wcf;

        [Fact]
        public void OnlyTheLiveControllerPassesVerifyControl()
        {
            // A is expected to become controller and B to be refused while A's channel is live.
            Assert.True(_wcf.A.BecomeController());
            Assert.False(_wcf.B.BecomeController());

            _wcf.A.ControlledOperation();
            // The fault message must carry the operation name, which reaches the client because
            // the service includes exception details in faults.
            var fault = Assert.ThrowsAny<FaultException>(() => _wcf.B.ControlledOperation());
            Assert.Contains(nameof(ITestService.ControlledOperation), fault.Message);
        }
    }

    [Collection(LoopbackDuplexCollection.Name)]
    public class MonitorCallbackManagerTests
    {
        private readonly LoopbackDuplexService _wcf;

        public MonitorCallbackManagerTests(LoopbackDuplexService wcf) => _wcf = wcf;

        [Fact]
        public void CallReachesARegisteredCallbackUntilItConfiguresOff()
        {
            // With both clients registered as monitors, one Call reaches each callback; TryTake
            // waits up to 10 seconds for the one-way delivery.
            _wcf.A.ConfigureMonitor(CallbackState.Monitor);
            _wcf.B.ConfigureMonitor(CallbackState.Monitor);
            _wcf.Service.Mcm.Call(cb => cb.Notify("one"));
            Assert.True(_wcf.CallbackA.Received.TryTake(out var first, 10000));
            Assert.Equal("one", first);
            Assert.True(_wcf.CallbackB.Received.TryTake(out _, 10000));

            // Configuring Off for A's session stops A's notifications, while B keeps receiving
            // them.
            _wcf.A.ConfigureMonitor(CallbackState.Off);
            _wcf.Service.Mcm.Call(cb => cb.Notify("two"));
            Assert.True(_wcf.CallbackB.Received.TryTake(out var second, 10000));
            Assert.Equal("two", second);
            // A 300 ms wait shows the second notification did not reach A.
            Assert.False(_wcf.CallbackA.Received.TryTake(out _, 300));
        }
    }
}
