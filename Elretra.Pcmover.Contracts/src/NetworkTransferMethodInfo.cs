using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The settings of a network transfer method: the target machine, whether it is secure, and its
    /// password.
    /// </summary>
    [DataContract]
    public class NetworkTransferMethodInfo
    {
        [DataMember]
        public string Target { get; set; }

        [DataMember]
        public bool bSecure { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
