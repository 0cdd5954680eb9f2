using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// An alert sent about a task.
    /// </summary>
    [DataContract]
    public class TaskAlertData
    {
    }
}
