using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// One network of this machine.
    /// </summary>
    [DataContract]
    public class NetworkInfo
    {
    }
}
