using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// A task the engine holds, by handle: its type, its source and destination machines, and
    /// whether it is ready.
    /// </summary>
    [DataContract]
    public class PcmTaskData
    {
        [DataMember]
        public int Handle { get; set; }

        [DataMember]
        public PcmTaskType TaskType { get; set; }

        [DataMember]
        public int SourceMachineHandle { get; set; }

        [DataMember]
        public int DestMachineHandle { get; set; }

        [DataMember]
        public bool IsReady { get; set; }
    }
}
