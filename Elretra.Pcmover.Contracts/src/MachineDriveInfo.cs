using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The drives of a machine.
    /// </summary>
    [DataContract]
    public class MachineDriveInfo
    {
    }
}
