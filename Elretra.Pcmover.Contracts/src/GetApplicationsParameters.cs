using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Which applications an application query returns.
    /// </summary>
    [DataContract]
    public class GetApplicationsParameters
    {
    }
}
