using Elretra.Pcmover.ClientEngine;
using Prism.Events;
using System.Collections.Generic;
using System.Linq;
using TransferManager.PcmMonitors.Computers;
using TransferManager.PcmMonitors.Transfers;

namespace TransferManager.PcmMonitors
{
    /// <summary>
    /// Class containing all PcmMonitor and TransferModel event classes. 
    /// Declared in a containing class to contain their namaspaces to avoid class naming conflicts
    /// </summary>
    public class PcmMonitorEvents
    {
        /// <summary>
        /// Event that should be published to indicate that a machine has been selected by the system or user.
        /// </summary>
        public class PcmMonitorSelected : PubSubEvent<PcmMonitor>
        {
        }
        /// <summary>
        /// Event that is published by PcmMonitor when it is added to the PcmMonitor collection.
        /// </summary>
        public class PcmMonitorAdded : PubSubEvent<PcmMonitor>
        {
        }
        /// <summary>
        /// Event that is published by PcmMonitor when it is removed from the PcmMonitor collection.
        /// </summary>
        public class PcmMonitorRemoved : PubSubEvent<PcmMonitor>
        {
        }
        /// <summary>
        /// Event that is published by PcmMonitor when its set of connections has changed.
        /// </summary>
        public class PcmMonitorEndpointChanged : PubSubEvent<PcmMonitor>
        {
        }
        /// <summary>
        /// Event that is published by PcmMonitor when a drive transfer has begun.
        /// </summary>
        public class PcmMonitorTransferChanged : PubSubEvent<PcmMonitor>
        {
        }
        /// <summary>
        /// Event that is pubished by PcmMonitor when its analysis state has changed and further analysis should be publically triggered.
        /// </summary>
        public class AnalysisChanged : PubSubEvent<PcmMonitor>
        {
        }

        /// <summary>
        /// Event that is published by PcmMonitor when its load state has changed.
        /// </summary>
        public class LoadStateChanged : PubSubEvent<PcmMonitor>
        {
        }
        /// <summary>
        /// Unify Resuming Support: Event that is published by PcmMonitor when its endpoints falls to zero.
        /// </summary>
        public class PcmMonitorNoEndpointsDuringTransfer : PubSubEvent<PcmMonitor>
        {
        }
        /// <summary>
        /// Unify Resuming Support: Event that is published by PcmMonitor when its first endpoint becomes available.
        /// </summary>
        public class PcmMonitorFirstEndpointDuringTransfer : PubSubEvent<PcmMonitor>
        {
        }
        /// <summary>
        /// Unify Resuming Support: Event that is published by PcmMonitor when its machine name info changes.
        /// </summary>
        public class MachineInfoChanged : PubSubEvent<PcmMonitor>
        {
        }

        /// <summary>
        /// Event that is published by MainWindow when a monitor fails to connect on its initial connection
        /// </summary>

        public class InitialConnectionFailed : PubSubEvent<PcmMonitor>
        {
        }

        /// <summary>
        /// Payload of SelectedComputersChanged: the monitors currently selected and the default
        /// policy path that goes with them.
        /// </summary>
        public class SelectedComputersInfo
        {
            public IReadOnlyList<PcmMonitor> Monitors { get; set; }
            public string DefaultPolicyPath { get; set; }
        }
        /// <summary>
        /// Published with the whole current selection each time, not with individual additions or
        /// removals.
        /// </summary>
        public class SelectedComputersChanged : PubSubEvent<SelectedComputersInfo> { }

        /// <summary>
        /// Event that requests that a transfer be launched between the given machines.
        /// </summary>
        public class LaunchTransferRequest : PubSubEvent<LaunchTransferRequestInfo>
        {
        }

        /// <summary>
        /// Event that is published when a new TransferModel has been created to record a drive transfer between two computers.
        /// </summary>
        public class TransferModelAdded : PubSubEvent<TransferModel>
        {

        }
        /// <summary>
        /// Event that is published when a TransferModel has been removed.
        /// </summary>
        public class TransferModelRemoved : PubSubEvent<TransferModel>
        {

        }
        /// <summary>
        /// Event that is published when a TransferModel transfers a computer to computer.
        /// This event should be completed with a later PcmMonitorEvents.DriveTransferEnded.
        /// </summary>
        public class DriveTransferStarted : PubSubEvent<TransferModel>
        {
        }
        /// <summary>
        /// Event that is published when the live TransferModel has completed its transfer (whether or not it succeeds) and is now considered 
        /// inactive or a prior transfer.
        /// Should be completed with a earlier PcmMonitorEvents.DriveTransferStarted.
        /// </summary>
        public class DriveTransferEnded : PubSubEvent<TransferModel>
        {
        }

        /// <summary>
        /// Published when a history entry is added to PriorTransferCollection.
        /// </summary>
        public class PriorTransferModelAdded : PubSubEvent<PriorTransfer>
        {
        }
        /// <summary>
        /// Published only when an entry was actually present and removed.
        /// </summary>
        public class PriorTransferModelRemoved : PubSubEvent<PriorTransfer>
        {
        }

        /// <summary>
        /// Published after an entry is attached, detached or updated and the history has been
        /// saved.
        /// </summary>
        public class PriorTransferModelChanged : PubSubEvent<PriorTransfer>
        {
        }
    }
}
