using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The authorization state of a task.
    /// </summary>
    [DataContract]
    public class AuthorizationInfo
    {
    }
}
