using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The local and remote speeds of a transfer activity.
    /// </summary>
    [DataContract]
    public class TransferSpeeds
    {
        [DataMember]
        public ulong LocalSpeed { get; set; }

        [DataMember]
        public ulong RemoteSpeed { get; set; }
    }
}
