using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The drives of a task.
    /// </summary>
    [DataContract]
    public class DriveData
    {
    }
}
