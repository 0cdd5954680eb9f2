using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The settings of an image transfer method.
    /// </summary>
    [DataContract]
    public class ImageMapData
    {
    }
}
