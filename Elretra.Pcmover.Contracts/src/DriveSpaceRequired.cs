using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The space a transfer needs on one drive.
    /// </summary>
    [DataContract]
    public class DriveSpaceRequired
    {
    }
}
