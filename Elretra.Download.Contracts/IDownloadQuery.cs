/*
 * Read-only queries with no session or callback, unlike the monitor and control contracts built on
 * them.
 */
using System;
using System.ServiceModel;

namespace Elretra.Download.Contracts
{
    /// <summary>
    /// Read-only queries of the download service.
    /// </summary>
    [ServiceContract(Namespace = "http://elretra.com/services/downloadcontracts/v2.0041")]
    public interface IDownloadQuery
    {
        [OperationContract]
        Version GetDownloadVersion();

        [OperationContract]
        DownloadStatusInfo GetDownloadStatus();
    }
}
