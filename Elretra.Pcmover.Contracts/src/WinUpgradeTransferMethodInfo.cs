using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The settings of a Windows upgrade transfer method.
    /// </summary>
    [DataContract]
    public class WinUpgradeTransferMethodInfo
    {
    }
}
