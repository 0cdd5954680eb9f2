using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using PCmover.Infrastructure;
using Prism.Events;
using TransferManager.ConfigureTransfer.ViewModels;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.UiEvents;
using TransferManager.PcmMonitors.Computers;
using TransferManager.PcmMonitors.Transfers;
using Xunit;
using static TransferManager.PcmMonitors.PcmMonitorEvents;

namespace Elretra.Tests.TransferManagerShell
{
    /// <summary> The ConfigureTransfer module's pane, through its view model and the events around it. </summary>
    public class ConfigureTransferTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ConfigureTransferTests" + Guid.NewGuid().ToString("N"));

        public ConfigureTransferTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary> A selected computer's monitor; only passed on, so built without its constructor, which needs WPF. </summary>
        private static PcmMonitor Monitor()
        {
            var mon = (PcmMonitor)FormatterServices.GetUninitializedObject(typeof(PcmMonitor));
            GC.SuppressFinalize(mon);
            return mon;
        }

        [Fact]
        public void TwoSelectedComputersWithTheUsersOldAndNewChoiceAndPolicyMakeOneLaunchRequest()
        {
            // Made off xunit's synchronization context (which Mono's pool threads may also carry from an
            // earlier test), so UI-thread subscribers run on the publisher's thread.
            SynchronizationContext.SetSynchronizationContext(null);
            var ea = new EventAggregator();
            var vm = new ConfigureTransferViewModel(ea);
            var launched = new List<LaunchTransferRequestInfo>();
            ea.GetEvent<LaunchTransferRequest>().Subscribe(launched.Add, ThreadOption.PublisherThread, true);
            string requested = null;
            ea.GetEvent<PolicyRequested>().Subscribe(path => requested = path, ThreadOption.PublisherThread, true);
            var policyFile = Path.Combine(_folder, "transfer.pol");
            new DefaultPolicy(DefaultPolicy.DefaultType.Normal).WriteProfile(policyFile);
            PcmMonitor dell = Monitor(), ibm = Monitor();

            // The computer list publishes the selection; the user makes the second one the old computer.
            ea.GetEvent<SelectedComputersChanged>().Publish(new SelectedComputersInfo { Monitors = new List<PcmMonitor> { dell, ibm }, DefaultPolicyPath = "default.pol" });
            vm.OldMachine = ibm;
            vm.SerialNumber = "SERIAL-1";
            vm.Email = "user@example.com";
            // The shell's policy picker answers the pane's request.
            ((System.Windows.Input.ICommand)vm.ChangePolicyCommand).Execute(null);
            ea.GetEvent<PolicySelected>().Publish(new PolicyFileName(policyFile));
            ((System.Windows.Input.ICommand)vm.CreateTransferCommand).Execute(null);

            Assert.Equal("default.pol", requested);
            var request = Assert.Single(launched);
            Assert.Same(ibm, request.Machines.OldMachine);
            Assert.Same(dell, request.Machines.NewMachine);
            Assert.Equal(policyFile, request.PolicyInfo.PolicyPath);
            Assert.Equal(policyFile, request.PolicyInfo.Policy.PolicyPath);
            Assert.Equal("SERIAL-1", request.AuthInfo.SerialNumber);
            Assert.Equal("user@example.com", request.AuthInfo.Email);
        }
    }
}
