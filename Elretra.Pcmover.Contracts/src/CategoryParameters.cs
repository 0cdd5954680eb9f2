using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Which categories a category query returns.
    /// </summary>
    [DataContract]
    public class CategoryParameters
    {
    }
}
