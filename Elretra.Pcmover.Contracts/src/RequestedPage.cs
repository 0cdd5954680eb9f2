using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Which page of a paged result is asked for.
    /// </summary>
    [DataContract]
    public class RequestedPage
    {
    }
}
