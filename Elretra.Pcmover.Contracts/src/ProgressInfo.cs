using System;
using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The progress of an activity at one point in time.
    /// </summary>
    [DataContract]
    public class ProgressInfo
    {
        [DataMember]
        public DateTime TimeStampUtc { get; set; }

        [DataMember]
        public string Task { get; set; }

        [DataMember]
        public string Action { get; set; }

        [DataMember]
        public string Item { get; set; }

        [DataMember]
        public ushort Percentage { get; set; }

        [DataMember]
        public long BytesProcessed { get; set; }
    }
}
