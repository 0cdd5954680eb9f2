/*
 * Checks the wizard parameters that DriveTransfer builds from a computer's monitor and a launch
 * request. A subclass exposes the protected GetWizardParameters, a hand-assembled PcmMonitor
 * supplies the control endpoint and the services' connector, and the test compares each parameter
 * with what the request and monitor held.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using TransferManager.ControlTransfer.ViewModels;
using TransferManager.Infrastructure;
using TransferManager.MockServices;
using TransferManager.PcmMonitors.Computers;
using TransferManager.PcmMonitors.Transfers;
using Unity;
using WizardModule;
using Xunit;

namespace Elretra.Tests.ControlTransfer
{
    /// <summary> The driven transfer's side that runs without WPF: the parameters it starts the wizard with. </summary>
    public class DriveTransferTests
    {
        /// <summary>
        /// Mock mode with the transfer manager on and the policy manager off; the work folder is
        /// the system temp folder.
        /// </summary>
        private class Configuration : ITransferManagerConfiguration
        {
            public bool UseMock => true;
            public bool UseTransferManager => true;
            public bool UsePolicyManager => false;
            public string WorkFolder => System.IO.Path.GetTempPath();
            public int SimulatorSpeed => 1;
            public PcmoverEdition PcmoverEngineEdition => PcmoverEdition.Enterprise;
        }

        /// <summary> Gives the test the parameters DriveTransfer builds for the wizard. </summary>
        private class TestDriveTransfer : DriveTransfer
        {
            /// <summary>
            /// A new Unity container and its own trace source, so nothing is shared with other
            /// tests.
            /// </summary>
            public TestDriveTransfer() : base(new UnityContainer(), new Configuration(), new LlTraceSource("DriveTransferTests"))
            {
            }

            public WizardParameters Parameters(PcmMonitor mon, LaunchTransferRequestInfo launchInfo) => GetWizardParameters(mon, launchInfo);
        }

        /// <summary>
        /// A computer's monitor with its endpoints and its services' connector. Its constructor queues
        /// work on the WPF dispatcher, which Mono lacks, so it is built without it.
        /// </summary>
        private static PcmMonitor Monitor(EndpointAddress control, IPcmoverWcf wcf)
        {
            // GetUninitializedObject allocates the monitor without running any constructor, so
            // every field stays at its default except the two set below.
            var mon = (PcmMonitor)FormatterServices.GetUninitializedObject(typeof(PcmMonitor));
            // Keeps the finalizer from running later on an object whose constructor never ran.
            GC.SuppressFinalize(mon);
            var model = new PcmServiceModel(new PcmoverEndpointAddress(PcmoverEndpointType.PcmoverControl, control));
            // The fields behind the Model and PcmoverWcf properties are written by reflection, as
            // the object is not built through its constructor.
            typeof(PcmMonitor).GetField("<Model>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mon, model);
            typeof(PcmMonitor).GetField("<PcmoverWcf>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mon, wcf);
            return mon;
        }

        [Fact]
        public void TheWizardGetsTheEngineAddressPolicyLicenceAndSslSettingsOfTheRequest()
        {
            var control = new EndpointAddress("net.tcp://127.0.0.1:29719/pcmoverservice/v2.0041/control");
            var wcf = new MockPcmoverWcf();
            var policy = new DefaultPolicy();
            // Two SSL flags are set so the test can see that this policy object's own settings,
            // not defaults, reach the wizard.
            policy.enginePolicy.Connection.Network.Settings.SSLFlags = SSLFlags.USE_SSL | SSLFlags.REQUIRE_CUSTOM_CA;
            var launchInfo = new LaunchTransferRequestInfo
            {
                AuthInfo = new AuthorizationRequestData { SerialNumber = "SERIAL-1", Email = "user@example.com" },
                PolicyInfo = new PolicyInfo { Policy = policy, PolicyPath = "/tmp/transfer.pol" }
            };
            var drive = new TestDriveTransfer();
            // Keeps the transfer's finalizer from running after the test ends.
            GC.SuppressFinalize(drive);

            var p = drive.Parameters(Monitor(control, wcf), launchInfo);

            Assert.Equal(control, p.PcmoverServiceAddress);
            // Checks reference identity: the wizard gets the very connector the monitor holds.
            Assert.Same(wcf, p.ConnectToPcmoverService);
            Assert.Equal("/tmp/transfer.pol", p.PolicyInfo.PolicyPath);
            Assert.Equal(SSLFlags.USE_SSL | SSLFlags.REQUIRE_CUSTOM_CA, p.PolicyInfo.Policy.enginePolicy.Connection.Network.Settings.SSLFlags);
            Assert.Equal("SERIAL-1", p.AuthInfo.SerialNumber);
            Assert.Equal("user@example.com", p.AuthInfo.Email);
            // The wizard's connection id is the transfer's own TransferId.
            Assert.Equal(drive.TransferId, p.ConnectionId);
        }
    }
}
