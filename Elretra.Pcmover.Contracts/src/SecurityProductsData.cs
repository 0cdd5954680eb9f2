using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The security products found on this machine.
    /// </summary>
    [DataContract]
    public class SecurityProductsData
    {
    }
}
