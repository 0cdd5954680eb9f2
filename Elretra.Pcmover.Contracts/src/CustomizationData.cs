using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The result of a change to the customization of a task.
    /// </summary>
    [DataContract]
    public class CustomizationData
    {
    }
}
