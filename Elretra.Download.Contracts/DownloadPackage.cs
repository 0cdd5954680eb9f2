using System.Runtime.Serialization;

namespace Elretra.Download.Contracts
{
    /// <summary>
    /// One package that the download service fetches and installs.
    /// </summary>
    [DataContract]
    public class DownloadPackage
    {
    }
}
