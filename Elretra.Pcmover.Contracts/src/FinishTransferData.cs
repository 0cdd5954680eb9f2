using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The result of the actions run after a transfer.
    /// </summary>
    [DataContract]
    public class FinishTransferData
    {
    }
}
