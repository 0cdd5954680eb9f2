using System.Runtime.Serialization;

namespace Elretra.Download.Contracts
{
    /// <summary>
    /// What the download service is doing.
    /// </summary>
    public enum DownloadState
    {
        Idle,
        Downloading,
        /// <summary> A download is running: the same as Downloading. </summary>
        Active = Downloading
    }

    /// <summary>
    /// The state of the download service and whether a client controls it.
    /// </summary>
    [DataContract]
    public class DownloadStatusInfo
    {
        [DataMember]
        public DownloadState State { get; set; }

        [DataMember]
        public bool HasController { get; set; }
    }
}
