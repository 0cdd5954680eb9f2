using System.ServiceModel;

namespace Elretra.Download.Contracts
{
    /// <summary>
    /// Status events of the download service.
    /// </summary>
    public interface IDownloadMonitorCallback
    {
        [OperationContract(IsOneWay = true)]
        void DownloadStatusChanged(DownloadStatusInfo statusInfo);
    }
}
