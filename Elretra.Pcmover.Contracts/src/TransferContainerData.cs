using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The items of one container of a task.
    /// </summary>
    [DataContract]
    public class TransferContainerData
    {
    }
}
