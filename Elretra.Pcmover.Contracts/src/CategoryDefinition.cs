using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// One category of the items of a machine or a task.
    /// </summary>
    [DataContract]
    public class CategoryDefinition
    {
    }
}
