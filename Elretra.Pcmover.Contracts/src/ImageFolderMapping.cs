using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// A folder path inside a Windows image (VStr) and the physical path it maps to (PStr).
    /// </summary>
    [DataContract]
    public class ImageFolderMapping
    {
        [DataMember]
        public string VStr { get; set; }

        [DataMember]
        public string PStr { get; set; }
    }
}
