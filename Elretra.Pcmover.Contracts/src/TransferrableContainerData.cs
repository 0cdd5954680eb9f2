using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The items of one container that a task can transfer.
    /// </summary>
    [DataContract]
    public class TransferrableContainerData
    {
    }
}
