using System.Collections.Generic;
using System.Linq;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// Works out from a service's data where its computer stands in a transfer (see
    /// <see cref="Analyze"/>). It also passes the data on, so it serves where the data is asked for.
    /// </summary>
    public class PcmoverServiceAnalysis : PcmoverTransferState, IPcmoverServiceData
    {
        public PcmoverServiceAnalysis(IPcmoverServiceData data, LlTraceSource ts)
        {
            Data = data;
            Ts = ts;
        }

        /// <summary> The data analysed. </summary>
        public IPcmoverServiceData Data { get; }

        protected LlTraceSource Ts { get; }

        /// <summary>
        /// Sets the state from the data:
        /// <list type="bullet">
        /// <item>ThisMachine is the machine of type This; the transfer id, whether the transfer stays
        /// on one computer, the other host and whether this is the source come from the public
        /// properties the controller set.</item>
        /// <item>Role and the other machine: this machine is the source of the fill task on the old
        /// computer and its destination on the new one. Without a fill task the source property or a
        /// listen activity (the old computer waits for the new one) make it the old computer, and a
        /// snapshot or transfer activity (the new computer gets the old one's data) the new one.</item>
        /// <item>The other machine's name is its NetName, else the target of the transfer method the
        /// new computer connects with.</item>
        /// <item>Type: Undo for an undo activity, Profile on one computer; with a fill task or a
        /// transfer activity, the kind of its transfer method (File, Image, else PCToPC); Connect
        /// while discovery, listen or snapshot activities connect the computers; NotStarted with
        /// other activities, None with none.</item>
        /// <item>Step: Done once the transfer activity (or the listen activity that served it) has
        /// succeeded; Transferring while it runs or the listener serves the journal or fill;
        /// Downloading during a download; Customizing with a fill task; Preparing while any other
        /// activity runs; else NotStarted.</item>
        /// </list>
        /// </summary>
        public void Analyze()
        {
            var activities = Data.Activities.ToList();
            var machines = Data.Machines.ToList();
            var thisMachine = machines.FirstOrDefault(m => m.Type == MachineType.This);
            ThisMachine = thisMachine;
            TransferId = Data.GetPublicProperty(PublicProperties.TransferIdProperty);
            var single = Data.GetPublicProperty(PublicProperties.IsSingleMachineModeProperty);
            SingleMachineTransfer = single == null ? (bool?)null : single == PcmoverProperties.TrueFalseValue(true);
            var isSource = Data.GetPublicProperty(PublicProperties.SrcOrDstProperty) == PublicProperties.SrcValue;

            var transfer = Last(activities, ActivityType.Transfer);
            var listen = Last(activities, ActivityType.Listen);
            var snapshot = Last(activities, ActivityType.GetSnapshot);
            var fill = thisMachine == null ? null : Data.Tasks.LastOrDefault(t => t.TaskType == PcmTaskType.Fill
                && (t.SourceMachineHandle == thisMachine.Handle || t.DestMachineHandle == thisMachine.Handle));

            // Role and the other machine
            OtherMachineData = null;
            if (fill != null)
            {
                Role = fill.SourceMachineHandle == thisMachine.Handle ? TransferRole.OldComputer : TransferRole.NewComputer;
                var other = Role == TransferRole.OldComputer ? fill.DestMachineHandle : fill.SourceMachineHandle;
                OtherMachineData = machines.FirstOrDefault(m => m.Handle == other);
            }
            else if (isSource || listen != null)
            {
                Role = TransferRole.OldComputer;
            }
            else if (snapshot != null || transfer != null)
            {
                Role = TransferRole.NewComputer;
            }
            else
            {
                Role = TransferRole.None;
            }

            // The transfer method: the transfer activity's, else the snapshot's, else the first known.
            var methodHandle = transfer != null ? Data.GetTransferActivityParameters(transfer.Handle)?.TransferMethodHandle ?? 0
                : snapshot != null ? Data.GetActivityTransferMethodHandle(snapshot.Handle) : 0;
            var methods = Data.TransferMethods.ToList();
            var method = methods.FirstOrDefault(m => m.Handle == methodHandle) ?? methods.FirstOrDefault();
            OtherComputerMachineName = OtherMachineData?.NetName
                ?? (methodHandle == 0 ? null : Data.GetNetworkTransferMethodInfo(methodHandle)?.Target);
            OtherComputerHostName = Data.GetPublicProperty(PublicProperties.ConfiguredTargetProperty) ?? OtherComputerMachineName;

            TransferType = Last(activities, ActivityType.Undo) != null ? TransferTypeEnum.Undo
                : SingleMachineTransfer == true ? TransferTypeEnum.Profile
                : fill != null || transfer != null ? TypeOf(method)
                : Last(activities, ActivityType.Discovery) != null || listen != null || snapshot != null ? TransferTypeEnum.Connect
                : activities.Count > 0 ? TransferTypeEnum.NotStarted
                : TransferTypeEnum.None;

            var listenPhase = (ListenActivityPhase)(listen?.Phase ?? 0);
            Step = Succeeded(transfer) || (fill != null && Succeeded(listen)) ? TransferStep.Done
                : Runs(transfer) || (Runs(listen) && listenPhase >= ListenActivityPhase.ProcessingAcceptJournal) ? TransferStep.Transferring
                : Runs(Last(activities, ActivityType.Download)) ? TransferStep.Downloading
                : fill != null ? TransferStep.Customizing
                : activities.Any(Runs) ? TransferStep.Preparing
                : TransferStep.NotStarted;
        }

        /// <summary> The first activity of the type, or null. </summary>
        public ActivityInfo GetActivity(ActivityType type) => Data.Activities.FirstOrDefault(a => a.Type == type);

        /// <summary> The first activity of the type that works on the machine, or null. </summary>
        public ActivityInfo GetMachineActivity(ActivityType type, int machineHandle) =>
            Data.Activities.FirstOrDefault(a => a.Type == type && Data.GetActivityMachineHandle(a.Handle) == machineHandle);

        private static ActivityInfo Last(List<ActivityInfo> activities, ActivityType type) => activities.LastOrDefault(a => a.Type == type);

        private static bool Runs(ActivityInfo activity) => activity != null && activity.State.IsRunning();

        private static bool Succeeded(ActivityInfo activity) => activity != null && activity.State == ActivityState.Success;

        private static TransferTypeEnum TypeOf(TransferMethodData method)
        {
            switch (method?.TransferMethodType)
            {
                case TransferMethodEnum.File:
                    return TransferTypeEnum.File;
                case TransferMethodEnum.Image:
                    return TransferTypeEnum.Image;
                default:
                    return TransferTypeEnum.PCToPC;
            }
        }

        public PcmoverStatusInfo PcmoverInfo => Data.PcmoverInfo;

        public IEnumerable<ActivityInfo> Activities => Data.Activities;

        public IEnumerable<MachineData> Machines => Data.Machines;

        public IEnumerable<PcmTaskData> Tasks => Data.Tasks;

        public IEnumerable<TransferMethodData> TransferMethods => Data.TransferMethods;

        public string GetPublicProperty(string key) => Data.GetPublicProperty(key);

        public TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle) => Data.GetTransferActivityParameters(transferActivityHandle);

        public int GetActivityTransferMethodHandle(int transferMethodActivityHandle) => Data.GetActivityTransferMethodHandle(transferMethodActivityHandle);

        public int GetActivityMachineHandle(int machineActivityHandle) => Data.GetActivityMachineHandle(machineActivityHandle);

        public NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle) => Data.GetNetworkTransferMethodInfo(networkTransferMethodHandle);
    }
}
