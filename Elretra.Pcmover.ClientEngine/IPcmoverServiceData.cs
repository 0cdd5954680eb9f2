using System.Collections.Generic;
using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// What a PCmover service holds: its status, its activities, machines, tasks, transfer
    /// methods and public properties, and the details of single objects that the transfer
    /// analysis asks for.
    /// </summary>
    public interface IPcmoverServiceData
    {
        PcmoverStatusInfo PcmoverInfo { get; }

        IEnumerable<ActivityInfo> Activities { get; }

        IEnumerable<MachineData> Machines { get; }

        IEnumerable<PcmTaskData> Tasks { get; }

        IEnumerable<TransferMethodData> TransferMethods { get; }

        /// <summary> The value of a public property, or null when it is not set. </summary>
        string GetPublicProperty(string key);

        /// <summary> The parameters of a transfer activity, or null. </summary>
        TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle);

        /// <summary> The handle of the transfer method of an activity, or 0. </summary>
        int GetActivityTransferMethodHandle(int transferMethodActivityHandle);

        /// <summary> The handle of the machine of an activity, or 0. </summary>
        int GetActivityMachineHandle(int machineActivityHandle);

        /// <summary> The settings of a network transfer method, or null. </summary>
        NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle);
    }
}
