using System.ServiceModel;
using Elretra.Service.Contracts;

namespace Elretra.Download.Contracts
{
    /// <summary>
    /// The queries, plus status events sent to each session that configures its callbacks. The
    /// operation name differs from the PCmover monitor's, since the unified contract inherits both.
    /// </summary>
    [ServiceContract(Namespace = "http://elretra.com/services/downloadcontracts/v2.0041", CallbackContract = typeof(IDownloadMonitorCallback), SessionMode = SessionMode.Required)]
    public interface IDownloadMonitor : IDownloadQuery
    {
        [OperationContract(Name = "DownloadConfigureMonitorCallbacks")]
        void ConfigureMonitorCallbacks(CallbackState monitorCallbackState);
    }
}
