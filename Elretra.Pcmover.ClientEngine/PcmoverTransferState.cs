using System.Collections.Generic;
using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// Where a computer stands in a transfer: its type, its role and step, the transfer's id and
    /// the other computer. Two states are equal when every one of these is.
    /// </summary>
    public class PcmoverTransferState
    {
        /// <summary> The kind of transfer; None (0) while nothing tells it. </summary>
        public enum TransferTypeEnum
        {
            None,
            /// <summary> PCmover runs but no transfer has begun. </summary>
            NotStarted,
            File,
            Image,
            PCToPC,
            /// <summary> A transfer within one computer. </summary>
            Profile,
            Undo,
            /// <summary> The computers are still finding and connecting to each other. </summary>
            Connect
        }

        public enum TransferStep
        {
            NotStarted,
            Preparing,
            Customizing,
            Transferring,
            Downloading,
            Done
        }

        /// <summary> The computer's side of the transfer; None (0) while unknown. </summary>
        public enum TransferRole
        {
            None,
            /// <summary> The computer the data comes from. </summary>
            OldComputer,
            /// <summary> The computer the data goes to. </summary>
            NewComputer,

            // The same roles under the names other callers use.
            Donor = OldComputer,
            Transfer = OldComputer,
            Recipient = NewComputer,
            Receive = NewComputer
        }

        public PcmoverTransferState()
        {
        }

        /// <summary> A copy of <paramref name="other"/>, to compare later states with. </summary>
        public PcmoverTransferState(PcmoverTransferState other)
        {
            TransferType = other.TransferType;
            Role = other.Role;
            Step = other.Step;
            TransferId = other.TransferId;
            ThisMachine = other.ThisMachine;
            OtherMachineData = other.OtherMachineData;
            OtherComputerMachineName = other.OtherComputerMachineName;
            OtherComputerHostName = other.OtherComputerHostName;
            SingleMachineTransfer = other.SingleMachineTransfer;
        }

        public TransferTypeEnum TransferType { get; protected set; }

        public TransferRole Role { get; protected set; }

        public TransferStep Step { get; protected set; }

        public string TransferId { get; protected set; }

        /// <summary> The machine the service runs on. </summary>
        public MachineData ThisMachine { get; protected set; }

        /// <summary> The machine at the other end of the transfer; ThisMachine when both ends are this one. </summary>
        public MachineData OtherMachineData { get; protected set; }

        public string OtherComputerMachineName { get; protected set; }

        public string OtherComputerHostName { get; protected set; }

        /// <summary> Whether the transfer stays on this one computer; null while unknown. </summary>
        public bool? SingleMachineTransfer { get; protected set; }

        public bool KnowSingleMachineTransfer => SingleMachineTransfer.HasValue;

        public bool IsSingleMachineTransfer => SingleMachineTransfer == true;

        public override bool Equals(object obj) => obj is PcmoverTransferState other && WhatChanged(other).Length == 0;

        public override int GetHashCode() => (int)TransferType ^ ((int)Role << 4) ^ ((int)Step << 8) ^ (TransferId?.GetHashCode() ?? 0);

        /// <summary> The members in which <paramref name="other"/> differs, for the log; empty when none does. </summary>
        public string WhatChanged(PcmoverTransferState other)
        {
            var changes = new List<string>();
            Compare(changes, nameof(TransferType), TransferType, other.TransferType);
            Compare(changes, nameof(Role), Role, other.Role);
            Compare(changes, nameof(Step), Step, other.Step);
            Compare(changes, nameof(TransferId), TransferId, other.TransferId);
            Compare(changes, nameof(ThisMachine), ThisMachine?.Handle, other.ThisMachine?.Handle);
            Compare(changes, nameof(OtherMachineData), OtherMachineData?.Handle, other.OtherMachineData?.Handle);
            Compare(changes, nameof(OtherComputerMachineName), OtherComputerMachineName, other.OtherComputerMachineName);
            Compare(changes, nameof(OtherComputerHostName), OtherComputerHostName, other.OtherComputerHostName);
            Compare(changes, nameof(SingleMachineTransfer), SingleMachineTransfer, other.SingleMachineTransfer);
            return string.Join(", ", changes);
        }

        private static void Compare<T>(List<string> changes, string name, T value, T otherValue)
        {
            if (!EqualityComparer<T>.Default.Equals(value, otherValue))
            {
                changes.Add($"{name} {value} -> {otherValue}");
            }
        }
    }
}
