using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Network statistics of the engine.
    /// </summary>
    [DataContract]
    public class NetworkStatsData
    {
    }
}
