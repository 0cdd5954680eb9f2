using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The result of a check for an update of the application.
    /// </summary>
    [DataContract]
    public class AppUpdateData
    {
    }
}
