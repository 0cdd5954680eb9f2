using System.Collections.Generic;
using System.Linq;
using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// What a PCmover service holds at one moment, read through its query interface when built;
    /// the details of single objects are asked of the service when they are asked for.
    /// </summary>
    public class PcmoverServiceData : IPcmoverServiceData
    {
        private readonly IPcmoverQuery _query;
        private readonly IDictionary<string, string> _publicProperties;

        /// <summary> Reads the service's status and lists; a failed call throws. </summary>
        public PcmoverServiceData(IPcmoverQuery query)
        {
            _query = query;
            PcmoverInfo = query.GetPcmoverStatus();
            Activities = query.GetAllActivityInfo()?.ToList() ?? new List<ActivityInfo>();
            Machines = query.GetAllMachineData()?.ToList() ?? new List<MachineData>();
            Tasks = query.GetAllTaskData()?.ToList() ?? new List<PcmTaskData>();
            TransferMethods = query.GetAllTransferMethodData()?.ToList() ?? new List<TransferMethodData>();
            _publicProperties = query.GetAllPublicProperties() ?? new Dictionary<string, string>();
        }

        public PcmoverStatusInfo PcmoverInfo { get; }

        public IEnumerable<ActivityInfo> Activities { get; }

        public IEnumerable<MachineData> Machines { get; }

        public IEnumerable<PcmTaskData> Tasks { get; }

        public IEnumerable<TransferMethodData> TransferMethods { get; }

        public string GetPublicProperty(string key) =>
            key != null && _publicProperties.TryGetValue(key, out var value) ? value : null;

        public TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle) =>
            _query.GetTransferActivityParameters(transferActivityHandle);

        public int GetActivityTransferMethodHandle(int transferMethodActivityHandle) =>
            _query.GetActivityTransferMethodHandle(transferMethodActivityHandle);

        public int GetActivityMachineHandle(int machineActivityHandle) =>
            _query.GetActivityMachineHandle(machineActivityHandle);

        public NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle) =>
            _query.GetNetworkTransferMethodInfo(networkTransferMethodHandle);
    }
}
