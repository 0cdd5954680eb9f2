using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The serial number and e-mail address a transfer is authorized with.
    /// </summary>
    [DataContract]
    public class AuthorizationRequestData
    {
        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public string Email { get; set; }
    }
}
