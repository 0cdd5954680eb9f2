using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// One report of a generate-reports activity.
    /// </summary>
    [DataContract]
    public class ReportData
    {
    }
}
