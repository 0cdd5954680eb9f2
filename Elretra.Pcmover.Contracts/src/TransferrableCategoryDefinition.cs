using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// One category of the items a task can transfer.
    /// </summary>
    [DataContract]
    public class TransferrableCategoryDefinition
    {
    }
}
