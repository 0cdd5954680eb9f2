using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The parameters of a test run.
    /// </summary>
    [DataContract]
    public class TestParameterData
    {
    }
}
