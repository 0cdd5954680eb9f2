using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The parameters of a transfer activity: its transfer method, its fill task, and whether undo
    /// is allowed.
    /// </summary>
    [DataContract]
    public class TransferActivityParameters
    {
        [DataMember]
        public int TransferMethodHandle { get; set; }

        [DataMember]
        public int FillTaskHandle { get; set; }

        [DataMember]
        public bool AllowUndo { get; set; }
    }
}
