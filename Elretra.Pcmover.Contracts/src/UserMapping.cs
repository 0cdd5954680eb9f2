using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// A user of the old machine and the user it maps to on the new one.
    /// </summary>
    [DataContract]
    public class UserMapping
    {
    }
}
