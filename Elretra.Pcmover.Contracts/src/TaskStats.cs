using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The statistics of a task.
    /// </summary>
    [DataContract]
    public class TaskStats
    {
    }
}
