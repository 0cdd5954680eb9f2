/*
 * Record of one simulated transfer task: its handle, type, source and destination machines,
 * transfer method, times and change-list flag. StartTime is set to the UTC creation time, and
 * Clone gives a field-by-field copy used to derive a new task from an existing one.
 */
using System;
using Elretra.Pcmover.Contracts;

namespace TransferManager.MockServices
{
    public class ServiceTask
    {
        public int Handle { get; set; }
        public PcmTaskType TaskType { get; set; }
        public MachineData SrcServiceMachine { get; set; }
        public MachineData DstServiceMachine { get; set; }
        public ServiceTransferMethodData TransferMethod { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool HasBuiltChangeLists { get; set; }

        public ServiceTask()
        {
            StartTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Shallow copy: the clone shares the machine and transfer-method objects and keeps the
        /// original StartTime rather than taking a new one.
        /// </summary>
        public ServiceTask Clone()
        {
            return (ServiceTask)MemberwiseClone();
        }
    }
}
