using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The outcome of a failed authorization check.
    /// </summary>
    [DataContract]
    public class ValidationResult
    {
    }
}
