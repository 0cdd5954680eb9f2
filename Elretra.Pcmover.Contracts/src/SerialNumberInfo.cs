using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// What is known about a serial number.
    /// </summary>
    [DataContract]
    public class SerialNumberInfo
    {
    }
}
