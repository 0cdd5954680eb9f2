using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The settings of a file transfer method.
    /// </summary>
    [DataContract]
    public class FileTransferMethodInfo
    {
    }
}
