using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The miscellaneous migration settings of a fill task.
    /// </summary>
    [DataContract]
    public class MiscSettingsData
    {
    }
}
