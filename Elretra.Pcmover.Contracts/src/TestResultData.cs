using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The result of a test run.
    /// </summary>
    [DataContract]
    public class TestResultData
    {
    }
}
