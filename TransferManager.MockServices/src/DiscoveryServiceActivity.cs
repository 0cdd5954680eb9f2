/*
 * Simulates machine discovery. Every mock computer on the shared WCF object, other than this one,
 * becomes a ConnectableMachine offered over the network transfer method. Each one is recorded and
 * reported to the manager. Run then blocks until the cancel event is signalled, so the activity
 * stays active until it is cancelled. The constructor keeps the first network transfer method in
 * the list, and each created machine carries that method's handle.
 */
using Elretra.Pcmover.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Elretra.Tools.Helpers;

namespace TransferManager.MockServices
{
    public class DiscoveryServiceActivity : ServiceActivity, ITransferMethodsActivity
    {
        /// <summary>
        /// The ConnectableMachines are public so that we can get them from the MockPcmoverService for AllowedTransferMethods test scenario.
        /// </summary>
        public List<ConnectableMachine> ConnectableMachines { get; } = new List<ConnectableMachine>();



        private string _serialNumber;
        private int _timeout = -1;
        private ServiceNetworkTransferMethodData _ntm = null;



        public IEnumerable<ServiceTransferMethodData> ActivityServiceTransferMethods { get; }



        public DiscoveryServiceActivity(MockPcmoverService manager, List<ServiceTransferMethodData> transferMethods, int timeout, string serialNumber) : base(ActivityType.Discovery, manager)
        {
            _timeout = timeout;
            _serialNumber = serialNumber;
            ActivityServiceTransferMethods = transferMethods;

            // Only the first ServiceNetworkTransferMethodData is kept. Whenever another computer
            // exists, the list must hold one, since CreateConnectableMachine reads _ntm.Handle.
            foreach(ServiceTransferMethodData stm in transferMethods)
                if (_ntm == null && stm is ServiceNetworkTransferMethodData)
                    _ntm = stm as ServiceNetworkTransferMethodData;
        }



        protected override void Run()
        {
            // This machine is excluded by comparing NetName with !=, an ordinal, case-sensitive
            // match. All machines are added in one pass before the wait.
            foreach (MockComputer computer in Manager.Computer.PcmoverWcf.Computers)
                if (computer.ThisMachine.NetName != Manager.ThisMachine.NetName)
                    AddConnectableMachine(CreateConnectableMachine(computer));

            // No machines are added after this point; the method returns only once cancellation
            // sets _cancelEvent.
            _cancelEvent.WaitOne();
        }

        private ConnectableMachine CreateConnectableMachine(MockComputer c)
        {
            ConnectableMachine CM = new ConnectableMachine();
            CM.NetName = c.ThisMachine.NetName;
            CM.FriendlyName = c.ThisMachine.FriendlyName;
            CM.CreationTime = DateTime.UtcNow;
            CM.SerialNumber = "";

            // Wrapping both machines in MachineAge lets IsOlderThan compare the found machine's
            // age and Windows version against this machine's.
            MachineAge their = new MachineAge() { Age = c.ThisMachine.Age, WindowsVersion = c.ThisMachine.WindowsVersion.Version };
            MachineAge mine = new MachineAge() { Age = Manager.ThisMachine.Age, WindowsVersion = Manager.ThisMachine.WindowsVersion.Version };

            CM.IsOld = their.IsOlderThan(mine);
            CM.Method = TransferMethodEnum.Network;
            CM.TransferMethodHandle = _ntm.Handle;

            CM.ConnectionName = "Network";
            // The link speed is fixed at 1000 * 1000 * 1000 = 1,000,000,000 for every discovered
            // machine.
            CM.LinkSpeed = 1000 * 1000 * 1000;
            CM.OperatingSystem = c.ThisMachine.WindowsVersion.VersionString;
            Version v = c.ThisMachine.WindowsVersion.Version;
            CM.OSmajor = v.Major;
            CM.OSminor = v.Minor;
            CM.OSbuild = v.Build;
            CM.Cpu = "Intel";
            CM.HasValidSerialNumber = true;
            CM.XPVersion = false;

            return CM;
        }

        private void AddConnectableMachine(ConnectableMachine connectable)
        {
            ConnectableMachines.Add(connectable);

            // Passing Info.Handle tells the manager which discovery activity found the machine.
            Manager.NotifyOnDiscoveredMachine(Info.Handle, connectable);
        }
    }
}
