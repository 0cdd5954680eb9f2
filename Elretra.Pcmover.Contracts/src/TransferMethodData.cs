using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// A transfer method the engine holds, by handle, and its kind.
    /// </summary>
    [DataContract]
    public class TransferMethodData
    {
        [DataMember]
        public int Handle { get; set; }

        [DataMember]
        public TransferMethodEnum TransferMethodType { get; set; }
    }
}
