/*
 * One-way events sent only to the download service's controller, on top of the status events that
 * monitors also get.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Elretra.Download.Contracts
{
    /// <summary>
    /// Events of the download service sent to its controller.
    /// </summary>
    public interface IDownloadControlCallback : IDownloadMonitorCallback
    {
        /// <summary>
        /// One-way, so the service sends the failed package names and does not wait for the
        /// controller to handle them.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DisplayDownloadError(IEnumerable<string> FailedPackages);

        [OperationContract(IsOneWay = true)]
        void DownloadCompleted(bool restart);

        [OperationContract(IsOneWay = true)]
        void PackageUpdated(DownloadPackage package);

        [OperationContract(IsOneWay = true)]
        void TimeToReboot();
    }
}
