using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The space of one drive of a machine.
    /// </summary>
    [DataContract]
    public class DriveSpaceData
    {
    }
}
