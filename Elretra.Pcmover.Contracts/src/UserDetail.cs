using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// A user account: its display name and its kind.
    /// </summary>
    [DataContract]
    public class UserDetail
    {
        [DataMember]
        public string FriendlyName { get; set; }

        [DataMember]
        public UserType UserType { get; set; }
    }
}
