using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// One application of a machine or a task, as listed and changed through the control contract.
    /// </summary>
    [DataContract]
    public class ApplicationData
    {
    }
}
