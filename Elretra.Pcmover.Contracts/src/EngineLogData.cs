using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The logging settings of the engine.
    /// </summary>
    [DataContract]
    public class EngineLogData
    {
    }
}
