using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// One item filter of a task.
    /// </summary>
    [DataContract]
    public class ItemFilterData
    {
    }
}
