using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The SSL settings of this machine or of a network transfer method.
    /// </summary>
    [DataContract]
    public class SslInfo
    {
    }
}
