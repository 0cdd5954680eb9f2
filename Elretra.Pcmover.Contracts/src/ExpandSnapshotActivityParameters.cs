using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The parameters of a snapshot expansion activity.
    /// </summary>
    [DataContract]
    public class ExpandSnapshotActivityParameters
    {
    }
}
