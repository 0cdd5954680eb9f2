using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// What PCmover is initialized with: the edition and the policy file.
    /// </summary>
    [DataContract]
    public class InitPcmoverData
    {
        [DataMember]
        public PcmoverEdition Edition { get; set; }

        [DataMember]
        public string PolicyFile { get; set; }
    }
}
